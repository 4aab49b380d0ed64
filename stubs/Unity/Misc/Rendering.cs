// Stand-in for UnityEngine.Rendering's AsyncGPUReadback: reads a texture's pixels and calls back on the next loop turn.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        private readonly Color32[] pixels;

        internal AsyncGPUReadbackRequest(Color32[] pixels)
        {
            this.pixels = pixels;
        }

        public bool hasError
        {
            get { return pixels == null; }
        }

        public bool done
        {
            get { return true; }
        }

        public NativeArray<T> GetData<T>() where T : struct
        {
            return new NativeArray<T>(MemoryMarshal.Cast<Color32, T>(pixels).ToArray());
        }
    }

    public static class AsyncGPUReadback
    {
        /// <summary>
        /// This stub ignores mipIndex and dstFormat and always returns the Color32 pixels, unlike
        /// Unity, which reads that mip level in dstFormat.
        /// </summary>
        public static void Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            AsyncGPUReadbackRequest request = new AsyncGPUReadbackRequest((Color32[])src?.Pixels().Clone());
            SynchronizationContext context = SynchronizationContext.Current;
            if (context == null)
            {
                callback(request);
                return;
            }
            context.Post(_ => callback(request), null);
        }
    }
}
