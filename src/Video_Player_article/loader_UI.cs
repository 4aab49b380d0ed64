/*
 * Switches three optional scene objects between a loading view, a finished view and fully hidden;
 * every reference is null-checked, so any unassigned slot is skipped.
 */
using System;
using UnityEngine;

[Serializable]
public class LoaderUI
{
    public GameObject parent;
    public GameObject loader;
    public GameObject complete;

    // Show only loader
    public void ShowLoader()
    {
        if (parent != null) parent.SetActive(true);
        if (loader != null) loader.SetActive(true);
        if (complete != null) complete.SetActive(false);
    }

    // Show only complete
    public void ShowComplete()
    {
        // The parent is left as is, so the complete object only appears if ShowLoader or
        // SetParentActive has already activated the parent.
        if (loader != null) loader.SetActive(false);
        if (complete != null) complete.SetActive(true);
    }

    // Set parent active/inactive only
    public void SetParentActive(bool active)
    {
        if (parent != null) parent.SetActive(active);
    }

    // Reset all
    public void Reset()
    {
        if (loader != null) loader.SetActive(false);
        if (complete != null) complete.SetActive(false);
        if (parent != null) parent.SetActive(false);
    }
}
