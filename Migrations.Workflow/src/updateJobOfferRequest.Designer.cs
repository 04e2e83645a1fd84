using DAL.Workflow.ApplicationContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Migrations.Workflow.Migrations
{
    [DbContext(typeof(WorkflowContext))]
    [Migration("20230731122602_updateJobOfferRequest")]
    public partial class updateJobOfferRequest : Migration
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
        }
    }
}
