namespace SpiderMonkey
{
    /// <summary>
    /// The kind of error object an exception report stands for.
    /// </summary>
    public enum JSExnType : short
    {
        JSEXN_NONE = -1,
        JSEXN_ERR = 0,
        JSEXN_INTERNALERR = 1,
        JSEXN_EVALERR = 2,
        JSEXN_RANGEERR = 3,
        JSEXN_REFERENCEERR = 4,
        JSEXN_SYNTAXERR = 5,
        JSEXN_TYPEERR = 6,
        JSEXN_URIERR = 7
    }
}
