/*
 * Employee types with display text in DescriptionAttribute, numbered from 1 so that 0 names no
 * defined type.
 */
using System.ComponentModel;

namespace SharedKernel.Global
{
    public static class Enums
    {
        public enum EmployeeType
        {
            [Description("Permanent")]
            Permanent = 1,
            [Description("Contractor")]
            Contractor = 2,
            [Description("Temporary")]
            Temporary = 3
        }
    }
}
