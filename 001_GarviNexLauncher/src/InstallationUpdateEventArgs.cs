namespace GarviNex.Launcher;

/// <summary>
/// Progress of an install. A failed install is reported as cancelled, with the reason in Description.
/// </summary>
public class InstallationUpdateEventArgs
{
    /// <summary>0 to 100.</summary>
    public int Progress { get; set; }
    /// <summary>Shown after the percentage; goes through string.Format, so no braces.</summary>
    public string? Description { get; set; }
    public bool IsComplete { get; set; }
    public bool IsCancelled { get; set; }
}
