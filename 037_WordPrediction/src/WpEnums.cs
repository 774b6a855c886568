/// <summary>
/// Integer codes for return case, update frequency, word class and word origin; the queue compares
/// the engine's class and origin integers against these values.
/// </summary>
public enum wpReturnCase : int
{
    RETURNCASE_NORMAL = 0,
    RETURNCASE_DICTATION = 1,
    RETURNCASE_ALLCAPITAL = 2,
    RETURNCASE_FIRSTCAPITAL = 3,
}

public enum wpUpdateFrequency : int
{
    UPDATEFREQUENCY_NONE = 0,
    UPDATEFREQUENCY_TEMPORARY = 1,
    UPDATEFREQUENCY_PERMANENT = 2,
}

public enum wpWordClass : int
{
    WORDCLASS_NORMAL = 0,
    WORDCLASS_ATERNATIVE = 1,
}

public enum wpWordOrigin : int
{
    WORDORIGIN_NORMAL = 0,
    WORDORIGIN_TOPIC = 1,
    WORDORIGIN_NEW = 2,
    WORDORIGIN_CUSTOM = 3,
}
