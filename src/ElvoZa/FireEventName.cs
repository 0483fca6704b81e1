/*
 * Enums for the language codes and the event names used in ElvoZa.
 */
namespace ElvoZa{
  
    public enum LanguageCode
    {
        EN,
        CN,
        JA,
        KO,
        FR

    }

    public enum FireEventName
    {
        NONE

    }
}
