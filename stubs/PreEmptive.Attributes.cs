// Stand-in for the obfuscator's attributes (PreEmptive.Attributes). The obfuscator is not here;
// these markers do nothing at run time.
using System;

namespace PreEmptive.Attributes
{
    public enum SinkElements { EventError }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class InsertTamperCheckAttribute : Attribute
    {
        public SinkElements ApplicationNotificationSinkElement { get; set; }
        public string ApplicationNotificationSinkName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TeardownAttribute : Attribute
    {
    }
}
