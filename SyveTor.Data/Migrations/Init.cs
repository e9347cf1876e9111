using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SyveTor.Data.Migrations
{
    public partial class Init : Migration
    {
    }
}
