/*
 * Adds no members to EventArgs, so it carries nothing but its type.
 */
using System;

namespace Capture96Classes
{
    public class MethodFieldUpdatedEventArgs : EventArgs
    {
    }
}
