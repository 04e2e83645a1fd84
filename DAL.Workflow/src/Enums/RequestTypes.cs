/*
 * Request type codes; OverTimeRequest's value 3 is what the grid query compares with
 * RequestView.RequestTypeId.
 */
namespace Models.Workflow.Enums
{
    public enum RequestTypes
    {
        OverTimeRequest = 3
    }
}
