/*
 * Declares an empty serializable class that has no members or behaviour.
 */
using System;

namespace Capture96Classes
{
    [Serializable()]
    public class Blanks
    {
    }
}
