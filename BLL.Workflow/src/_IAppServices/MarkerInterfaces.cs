namespace BLL.Workflow._IAppServices
{
    /// <summary>Marks a service whose requests are logged.</summary>
    public interface ILogData
    {
    }

    /// <summary>Marks a service whose requests send mail.</summary>
    public interface ISendMailData
    {
    }
}
