/*
 * Attaches one tooltip string to a class, method, property or field; it may appear only once per
 * target and is not inherited by derived classes or overriding members.
 */
using System;

namespace RevitConnector
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class TooltipAttribute : Attribute
    {
        public string Text { get; }

        public TooltipAttribute(string text)
        {
            Text = text;
        }
    }
}
