/*
 * Holds the settable state of one rule: ids for the rule, its subgroup and its main group, enabled
 * flags, a name, Written and Alternative text and a FromStart flag.
 */
namespace GuiWInFrame
{
    public class RulesViewModel
    {
        public int Id { get; set; }
        public int InternalRuleId { get; set; }
        public int InternalSubgroupId { get; set; }
        public int MainGroupId { get; set; }
        public int SubgroupId { get; set; }
        public bool DefaultEnabled { get; set; }
        public bool Enabled { get; set; }
        public string? Rulename { get; set; }
        public string? Written { get; set; }
        public string? Alternative { get; set; }
        public bool FromStart { get; set; }
        public bool ParentEnabled { get; set; }
    }
}
