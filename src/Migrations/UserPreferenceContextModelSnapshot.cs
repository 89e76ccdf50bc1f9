/*
 * Holds EF's record of the current model, which the tooling compares with the context when
 * scaffolding the next migration. It matches InitialCreate's target model exactly, so no model
 * change is pending. Like the design-time factory, it carries no default schema.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Brirelia.BuildingBlocks.UserPreferences.Store.Migrations
{
    /// <summary>
    /// Binds this snapshot to UserPreferenceContext, so the tooling picks it for that context.
    /// </summary>
    [DbContext(typeof(UserPreferenceContext))]
    class UserPreferenceContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.0-rtm-35687")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Brirelia.BuildingBlocks.UserPreferences.Store.UserPreferenceEntry", b =>
                {
                    // The Id is filled by the database default on insert, the same as in
                    // InitialCreate.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValueSql("newsequentialid()");

                    // Non-nullable, so required without an explicit IsRequired; UpdatedDate below
                    // is nullable and therefore optional.
                    b.Property<DateTime>("CreatedDate");

                    b.Property<string>("Data")
                        .IsRequired();

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<DateTime?>("UpdatedDate");

                    b.Property<string>("UserId")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id");

                    // Must stay in step with the HasIndex call in UserPreferenceContext, or the
                    // next scaffolded migration will alter the index.
                    b.HasIndex("Key", "UserId")
                        .IsUnique()
                        .HasAnnotation("SqlServer:Clustered", false);

                    b.ToTable("user_preference");
                });
#pragma warning restore 612, 618
        }
    }
}
