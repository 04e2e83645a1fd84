using Microsoft.EntityFrameworkCore.Infrastructure;
using DAL.Workflow.ApplicationContext;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Migrations.Workflow.Migrations;

public partial class updateJobOfferRequest : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
    }
}
