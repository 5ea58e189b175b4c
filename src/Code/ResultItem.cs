using System;

/// <summary>
///One professional of the search results, as a ProfessionalItemRow_new shows it.
///</summary>
public class ResultItem {
    public int id { get; set; }
    public string name { get; set; }
    public string firstname { get; set; }
    public string lastname { get; set; }
    public string address1 { get; set; }
    public string address2 { get; set; }
    public byte[] image { get; set; }
    public ProfessionalDay[] calendar { get; set; }
}
