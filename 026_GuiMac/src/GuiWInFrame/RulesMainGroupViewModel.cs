/*
 * Holds the settable display state of one main rule group: an id, enabled flags, a name and an
 * open flag.
 */
namespace GuiWInFrame
{
    public class RulesMainGroupViewModel
    {
        public int Id { get; set; }
        public bool DefaultEnabled { get; set; }
        public bool Enabled { get; set; }
        public string? Rulename { get; set; }
        public bool Open { get; set; }
    }
}
