/*
 * Holds the settable state of one rule subgroup: its ids, the id of its main group, enabled flags,
 * a name and an open flag.
 */
namespace GuiWInFrame
{
    public class RulesSubGroupViewModel
    {
        public int Id { get; set; }
        public int InternalSubgroupId { get; set; }
        public int MainGroupId { get; set; }
        public bool DefaultEnabled { get; set; }
        public bool Enabled { get; set; }
        public string? Rulename { get; set; }
        public bool Open { get; set; }
        public bool ParentEnabled { get; set; }
    }
}
