namespace Shared
{
    public enum TenseForms { NotSet, Pres, Past }
}
