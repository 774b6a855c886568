/*
 * Present and past tense, with NotSet first and the uppercase names as aliases.
 */
namespace Shared
{
    public enum TenseForms { NotSet, Pres, Past, PRESENT = Pres, PAST = Past }
}
