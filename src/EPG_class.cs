/*
 * Holds a program-guide response: a list of listings, each with text start and end times plus
 * numeric start and stop timestamps.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EpgResponse
{
    public List<EpgDataClass> epg_listings;
}

[Serializable]
public class EpgDataClass
{
    public string id;
    public string epg_id;
    public string channel_id;
    public string start;
    public string end;
    public string lang;
    public string title;
    public string description;
    public long start_timestamp;
    public long stop_timestamp;
    public int now_playing;
    public int has_archive;
}
