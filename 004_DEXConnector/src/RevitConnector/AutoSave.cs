/*
 * A mutable holder for one boolean auto-save flag.
 */
namespace RevitConnector;

public class AutoSave
{
    public bool IsAutoSave { get; set; }
}
