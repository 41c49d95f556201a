/*
 * Declares an empty marker attribute; with no AttributeUsage given, it may be placed on any
 * target.
 */
using System;

namespace XLib.Tests;

public class XTestMethodAttribute : Attribute
{
    public XTestMethodAttribute()
    {
    }
}
