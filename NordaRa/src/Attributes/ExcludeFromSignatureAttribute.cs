/*
 * Declares an empty marker attribute whose only information is its presence.
 */
using System;

namespace NordaRa.Attributes
{
    public class ExcludeFromSignatureAttribute : Attribute
    {
    }
}
