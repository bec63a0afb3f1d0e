/*
 * Character-part enums: OverrideType and PartsSpecialty are bit flags combined with |, while
 * PartKind gives each part a plain number with None at -1.
 */
namespace MT
{
    [System.Flags]
    public enum OverrideType
    {
        None = 0,

        BodyColor = 1 << 0,
        JacketColor = 1 << 1,
        PantsColor = 1 << 2,
        FootColor = 1 << 3,

        Slots = None,
        /// <summary>
        /// 0xF is the four color bits 1|2|4|8 together; Slots equals None, 0.
        /// </summary>
        Colors = 0xF,
    }

    public enum PartKind
    {
        None = -1,
        Head = 0,
        Body = 1,
        Hair = 2,
        Accessory = 3,
        Eyebrow = 4,
        Eye = 5,
        Eyelashes = 6,
        Pupil = 7,
        Nose = 8,       // lips
        Mouth = 9,
        Jacket = 10,
        Pants = 11,
    }

    [System.Flags]
    public enum PartsSpecialty
    {
        None = 0,
        HighHeels = 1 << 0,
        Exclusive = 1 << 1,

        OnePiece1 = 1 << 2,
        OnePiece2 = 1 << 3,
        OnePiece3 = 1 << 4,
        OnePiece4 = 1 << 5,
        OnePiece5 = 1 << 6,
    }
}
