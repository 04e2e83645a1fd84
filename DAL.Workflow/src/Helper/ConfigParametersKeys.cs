/*
 * Names under which the overtime settings are stored in the branch ConfigParameter table. Being
 * const strings, their values are copied into calling code at compile time, so changing one needs
 * callers rebuilt.
 */
namespace SharedKernel.Global.Helper
{
    /// <summary>Keys of the branch ConfigParameter table.</summary>
    public static class ConfigParametersKeys
    {
        public const string WFOverTimeFinalRequired = "WF_OverTimeFinalRequired";
        public const string WFOverTimeNumberShiftHours = "WF_OverTimeNumberShiftHours";
        public const string WFOvertimeRelatedIsToVacation = "WF_OvertimeRelatedIsToVacation";
        public const string WFPlacementOvertimeFinalHoursToShifthours = "WF_PlacementOvertimeFinalHoursToShifthours";
        public const string WFOvertimeRelatedToVacationCode = "WF_OvertimeRelatedToVacationCode";
    }
}
