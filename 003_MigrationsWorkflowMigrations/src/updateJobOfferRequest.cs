using Microsoft.EntityFrameworkCore.Infrastructure;
using DAL.Workflow.ApplicationContext;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Migrations.Workflow.Migrations;

[DbContext(typeof(WorkflowContext))]
[Migration("20230731122602_updateJobOfferRequest")]
public partial class updateJobOfferRequest : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    
}
