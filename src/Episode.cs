/*
 * Episode and Podcast DTOs filled from the episode endpoints, with nullable checks switched off so
 * any reference property may be null.
 */
using System.Collections.Generic;

#nullable disable

namespace fyyd;

public class Episode
{
    public int id { get; set; }
    public string title { get; set; }
    public string desc { get; set; }
    /// <summary>
    /// Kept as the received text; no date parsing takes place.
    /// </summary>
    public string releaseDate { get; set; }
    public int podcastId { get; set; }
    public int filesize { get; set; }
    public int duration { get; set; }
    public string enclosure { get; set; }
    public List<string> tags { get; set; }
    public Podcast podcast { get; set; }
}

public class Podcast
{
    public int id { get; set; }
    public string title { get; set; }
    public string xmlURL { get; set; }
    public string htmlURL { get; set; }
    public string imgURL { get; set; }
}
