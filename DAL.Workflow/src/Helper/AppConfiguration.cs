namespace SharedKernel.Global.Helper
{
    /// <summary>Application settings, set by the host at start.</summary>
    public static class AppConfiguration
    {
        public static bool PermissionNeedApprove { get; set; }
        public static bool IsWebTransaction { get; set; }
    }
}
