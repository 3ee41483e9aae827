namespace MediaMonkey_Remote_Library.Enums
{
    /// <summary>
    /// The list types of the Lists table; each name is also the Songs column that holds it.
    /// </summary>
    public enum Classification
    {
        Tempo = 1,
        Mood = 2,
        Occasion = 3,
        Quality = 4
    }
}
