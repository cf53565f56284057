/*
 * Pairs an enum value with the text shown for it.
 */
using System;

namespace HiveMonitoring.Models
{
    public class EnumValueDescription
    {
        public Enum Value { get; set; }
        public string Description { get; set; }
    }
}
