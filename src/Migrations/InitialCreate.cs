/*
 * Creates the preference table and its unique key-and-user index, and rolls back by dropping the
 * table. The operations name no schema of their own. BuildTargetModel records the model as it
 * stood after this migration, for comparison when later changes are diffed.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Brirelia.BuildingBlocks.UserPreferences.Store.Migrations
{
    /// <summary>
    /// These attributes bind the migration to the context and give it the id that the history table
    /// records once it is applied.
    /// </summary>
    [DbContext(typeof(UserPreferenceContext))]
    [Migration("20190125015053_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table must exist before the index that references its columns, so this step runs
            // first.
            migrationBuilder.CreateTable(
                name: "user_preference",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false, defaultValueSql: "newsequentialid()"),
                    Key = table.Column<string>(maxLength: 255, nullable: false),
                    UserId = table.Column<string>(maxLength: 255, nullable: false),
                    Data = table.Column<string>(nullable: false),
                    CreatedDate = table.Column<DateTime>(nullable: false),
                    UpdatedDate = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    // The primary key takes SQL Server's clustered index by default, which is why
                    // the index below is declared non-clustered.
                    table.PrimaryKey("PK_user_preference", x => x.Id);
                });

            // Enforces one row per Key and UserId pair; the service's lookups by that pair rely on
            // it returning at most one entry.
            migrationBuilder.CreateIndex(
                name: "IX_user_preference_Key_UserId",
                table: "user_preference",
                columns: new[] { "Key", "UserId" },
                unique: true)
                .Annotation("SqlServer:Clustered", false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its index and every stored preference.
            migrationBuilder.DropTable(
                name: "user_preference");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // These annotations record tooling metadata and SQL Server's 128-character identifier
            // limit. The identity strategy applies to integer keys, so it leaves the Guid Id
            // alone.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.0-rtm-35687")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Brirelia.BuildingBlocks.UserPreferences.Store.UserPreferenceEntry", b =>
                {
                    // ValueGeneratedOnAdd together with the SQL default lets the database, not the
                    // client, fill Id on insert.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValueSql("newsequentialid()");

                    // No IsRequired is needed here, since a non-nullable DateTime column is
                    // already required.
                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("Data")
                        .IsRequired();

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(255);

                    // Nullable type, so the column accepts null until an update stamps it.
                    b.Property<DateTime?>("UpdatedDate");

                    b.Property<string>("UserId")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id");

                    b.HasIndex("Key", "UserId")
                        .IsUnique()
                        .HasAnnotation("SqlServer:Clustered", false);

                    b.ToTable("user_preference");
                });
#pragma warning restore 612, 618
        }
    }
}
