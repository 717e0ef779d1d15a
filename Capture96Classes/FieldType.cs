/*
 * Kinds of plate field; every kind except undefiend, S, QN and QV becomes a named variable in
 * cutoff formulas.
 */
namespace Capture96Classes
{
    public enum FieldType
    {
        undefiend   = 0,
        S           = 1,
        QN          = 2,
        LPOS        = 3,
        POS         = 4,
        HPOS        = 5,
        LNEG        = 6,
        NEG         = 7,
        HNEG        = 8,
        BLK         = 9,
        CUT         = 10,
        QV          = 11,
    }
}
