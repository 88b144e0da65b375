/*
 * Marker attribute, applicable only to classes, that carries no data or behavior.
 */
using System;

namespace Velnelor.Desktop.Core.CommandProcessor;

[AttributeUsage(AttributeTargets.Class)]
public class AnonymousCommandAttribute : Attribute
{
}
