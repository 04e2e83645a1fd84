/*
 * Migration whose Up step applies no schema change to the database.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Migrations.Workflow.Migrations;

public partial class updateJobOfferRequest : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
    }
}
