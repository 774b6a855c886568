/*
 * Gender values; Unspecified, MALE and FEMALE alias Unknown, Male and Female.
 */
namespace Shared
{
    public enum Gender
    {
        Unknown,
        Male,
        Female,
        Neutral,
        Unspecified = Unknown,
        MALE = Male,
        FEMALE = Female
    }
}
