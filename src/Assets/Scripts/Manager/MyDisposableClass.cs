using System;

// Held by the UI classes from Awake to OnDestroy; it owns no resource of its own.
public class MyDisposableClass : IDisposable
{
    public void Dispose()
    {
    }
}
