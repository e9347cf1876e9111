/*
 * Moves the SQL Server schema for ApplicationDbContext forward one step, moves it back again, and
 * records the full model the schema should match afterwards. Up adds nullable columns to
 * PersistedGrants, DeviceCodes and Attendees. It then creates the Invitations table, tied to
 * Events and Persons by cascading foreign keys, and indexes the new columns. Down undoes each of
 * these steps in an order that respects index and column dependencies. BuildTargetModel never
 * touches the database; it rebuilds every entity, key, index, seed row and relationship by
 * type-name string, and EF Core reads that as this migration's target model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using SyveTor.Data;
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SyveTor.Data.Migrations

{
    /// <summary>
    /// The DbContext attribute binds the migration to ApplicationDbContext, so the migrations
    /// tooling applies it only to that context. EF Core sorts migrations by the Migration
    /// attribute's id string and writes that id to the migrations history table once Up has run. If
    /// the id is renamed, a database that already ran this step sees it as pending and tries to add
    /// the same columns and table again.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20210526183925_invitation")]
    public class invitation : Migration {
        /// <summary>
        /// The migration applier turns these operations into SQL and runs them in the order listed.
        /// Columns are added before any index is created because the composite PersistedGrants
        /// index names the SessionId column added here. The Invitations table is created before its
        /// two indexes for the same reason. Moving an index above the step that creates its column
        /// or table makes the generated SQL fail.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) {
            // Every added column is nullable and declares no database default. Rows already in
            // PersistedGrants, DeviceCodes and Attendees therefore stay valid and read NULL for
            // the new fields. A non-nullable column added to a populated table would need a
            // default value for those existing rows. The explicit type strings match the snapshot
            // below, for example datetime2 for the DateTime? ConsumedTime property.
            migrationBuilder.AddColumn<DateTime>( name : "ConsumedTime", table : "PersistedGrants", type : "datetime2", nullable : true, defaultValue : null, rowVersion : false, comment : null, collation : null);
            // The nvarchar(200) column type and maxLength 200 agree with the snapshot's
            // HasMaxLength(200) for Description. A value longer than 200 characters is rejected by
            // SQL Server when it is written, rather than being cut short silently.
            migrationBuilder.AddColumn<String>( name : "Description", table : "PersistedGrants", type : "nvarchar(200)", nullable : true, defaultValue : null, maxLength : 200, rowVersion : false, comment : null, collation : null);
            // SessionId is capped at 100 characters instead of nvarchar(max). An nvarchar(max)
            // column cannot be a key column of a SQL Server index, and SessionId becomes the
            // middle key of the composite PersistedGrants index created further down.
            migrationBuilder.AddColumn<String>( name : "SessionId", table : "PersistedGrants", type : "nvarchar(100)", nullable : true, defaultValue : null, maxLength : 100, rowVersion : false, comment : null, collation : null);
            // DeviceCodes receives the same Description and SessionId sizes as PersistedGrants,
            // 200 and 100 characters. A value that fits one table therefore fits the other.
            migrationBuilder.AddColumn<String>( name : "Description", table : "DeviceCodes", type : "nvarchar(200)", nullable : true, defaultValue : null, maxLength : 200, rowVersion : false, comment : null, collation : null);
            migrationBuilder.AddColumn<String>( name : "SessionId", table : "DeviceCodes", type : "nvarchar(100)", nullable : true, defaultValue : null, maxLength : 100, rowVersion : false, comment : null, collation : null);
            // Attendees gains a nullable InvitationDate column. Existing attendee rows hold NULL
            // until something writes a date. The matching model entry is the DateTime?
            // InvitationDate property in the Attendee block of BuildTargetModel.
            migrationBuilder.AddColumn<DateTime>( name : "InvitationDate", table : "Attendees", type : "datetime2", nullable : true, defaultValue : null, rowVersion : false, comment : null, collation : null);
            // Invitations links one Person to one Event through an invitation code. Every column
            // except SendDate and UseDate is NOT NULL. The defaultValue null arguments only mean
            // that no database default is declared, so each insert must supply InvitationCode,
            // EventId, PersonId, IsUsed and IsUpdate. Id comes from the identity column and is
            // left out of inserts. InvitationCode is nvarchar(max), so it cannot serve as an index
            // key.
            migrationBuilder.CreateTable( name : "Invitations", columns : table => new {
Id=table.Column<int>( type : "int", nullable : false, defaultValue : null, rowVersion : false, comment : null, collation : null ) .Annotation(@"SqlServer:Identity", @"1, 1"),
InvitationCode=table.Column<string>( type : "nvarchar(max)", nullable : false, defaultValue : null, rowVersion : false, comment : null, collation : null ),
EventId=table.Column<int>( type : "int", nullable : false, defaultValue : null, rowVersion : false, comment : null, collation : null ),
PersonId=table.Column<int>( type : "int", nullable : false, defaultValue : null, rowVersion : false, comment : null, collation : null ),
IsUsed=table.Column<bool>( type : "bit", nullable : false, defaultValue : null, rowVersion : false, comment : null, collation : null ),
IsUpdate=table.Column<bool>( type : "bit", nullable : false, defaultValue : null, rowVersion : false, comment : null, collation : null ),
SendDate=table.Column<DateTime>( type : "datetime2", nullable : true, defaultValue : null, rowVersion : false, comment : null, collation : null ),
UseDate=table.Column<DateTime>( type : "datetime2", nullable : true, defaultValue : null, rowVersion : false, comment : null, collation : null )
}, constraints : table => {
// Id becomes the primary key, which SQL Server makes clustered by default. The SqlServer:Identity
// annotation with 1, 1 has SQL Server assign ids starting at 1 and increasing by 1. Inserts leave
// Id out, and EF Core reads the generated value back after saving.
table.PrimaryKey(@"PK_Invitations", x => x.Id);
// Deleting an Events row makes SQL Server delete every invitation for that event as part of the
// same statement. For example, deleting event 5 while it has three invitations also removes those
// three Invitations rows.
table.ForeignKey( name : @"FK_Invitations_Events_EventId", column : x => x.EventId, principalTable : @"Events", principalColumn : @"Id", onDelete : ReferentialAction.Cascade);
// The Persons link cascades too, so an invitation row goes away as soon as either its event or its
// person is deleted. Neither foreign key can be left pointing at a missing row, and both columns
// are NOT NULL, so every invitation always has both parents.
table.ForeignKey( name : @"FK_Invitations_Persons_PersonId", column : x => x.PersonId, principalTable : @"Persons", principalColumn : @"Id", onDelete : ReferentialAction.Cascade);
});
            // The composite index keys on SubjectId, SessionId and Type, in that order. A query
            // filtering on SubjectId alone, or on SubjectId plus SessionId, can seek on it; a
            // query filtering on SessionId alone cannot, because SessionId is not the leading
            // column. The key width is 400 + 200 + 100 bytes for the three nvarchar columns, 700
            // bytes in total.
            migrationBuilder.CreateIndex( name : "IX_PersistedGrants_SubjectId_SessionId_Type", table : "PersistedGrants", columns : new String[] {
"SubjectId",
"SessionId",
"Type"});
            // Each foreign-key column gets its own non-unique index. Joins on EventId, and the
            // cascade from Events, can then find the dependent invitations without scanning the
            // whole table.
            migrationBuilder.CreateIndex( name : "IX_Invitations_EventId", table : "Invitations", column : "EventId");
            // Both indexes are non-unique, and no index covers EventId and PersonId together. An
            // event can therefore have many invitations, a person can hold many, and the same
            // person and event pair may appear more than once.
            migrationBuilder.CreateIndex( name : "IX_Invitations_PersonId", table : "Invitations", column : "PersonId");
        }

        /// <summary>
        /// Reverses Up, and the order of the steps matters. The Invitations table is dropped first,
        /// which also removes its two foreign keys and two indexes. The composite PersistedGrants
        /// index is dropped before the SessionId column it covers, because SQL Server refuses to
        /// drop a column that an index still depends on.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Dropping the table discards every invitation row. Running Up again afterwards
            // recreates the table empty, so this step cannot be undone without the data.
            migrationBuilder.DropTable( name : "Invitations");
            migrationBuilder.DropIndex( name : "IX_PersistedGrants_SubjectId_SessionId_Type", table : "PersistedGrants");
            // Dropping ConsumedTime, Description and SessionId from PersistedGrants, and the two
            // columns from DeviceCodes, loses only those values. The remaining columns and rows of
            // both tables are kept.
            migrationBuilder.DropColumn( name : "ConsumedTime", table : "PersistedGrants");
            migrationBuilder.DropColumn( name : "Description", table : "PersistedGrants");
            migrationBuilder.DropColumn( name : "SessionId", table : "PersistedGrants");
            migrationBuilder.DropColumn( name : "Description", table : "DeviceCodes");
            migrationBuilder.DropColumn( name : "SessionId", table : "DeviceCodes");
            // Only the InvitationDate values are lost. The Attendees table and its other columns
            // stay as they were.
            migrationBuilder.DropColumn( name : "InvitationDate", table : "Attendees");
        }
        /// <summary>
        /// Describes the whole model as it stands after this migration. Entity types are named by
        /// strings rather than CLR types, so this code needs no reference to those classes. The
        /// model is built in three passes: first each entity's properties, keys, indexes, table
        /// name and seed rows; then the relationships between entities; then the navigations on the
        /// principal side. The column types and lengths set here match what Up leaves in the
        /// database, so the next comparison starts from the real schema.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder) {
            // These are model-wide settings. 128 is SQL Server's limit on identifier length, which
            // EF Core respects when generating constraint and index names. ProductVersion records
            // the EF Core version that produced this model. IdentityColumn makes int keys with
            // ValueGeneratedOnAdd become SQL Server identity columns by default.
            modelBuilder.HasAnnotation(@"Relational:MaxIdentifierLength", 128 ).HasAnnotation(@"ProductVersion", @"5.0.6" ).HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn );
            // UserCode is the primary key. DeviceCode has a unique index, so each device code maps
            // to exactly one row and a duplicate insert fails. Expiration is indexed so rows can
            // be found by expiry time. Description and SessionId here match the two columns Up
            // adds to DeviceCodes.
            modelBuilder.Entity(@"IdentityServer4.EntityFramework.Entities.DeviceFlowCodes", b => {
b.Property<string> (@"UserCode")
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<string> (@"ClientId")
    .IsRequired()
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<DateTime> (@"CreationTime")
    .HasColumnType(@"datetime2");
// The column keeps the nvarchar(max) type set on it. The 50000 length is stored only as model
// metadata next to that type, so the database column itself does not limit values to 50000
// characters.
b.Property<string> (@"Data")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)")
    .HasMaxLength(50000);
b.Property<string> (@"Description")
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<string> (@"DeviceCode")
    .IsRequired()
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<DateTime?> (@"Expiration")
    .IsRequired()
    .HasColumnType(@"datetime2");
b.Property<string> (@"SessionId")
    .HasColumnType(@"nvarchar(100)")
    .HasMaxLength(100);
b.Property<string> (@"SubjectId")
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.HasKey( new [] {@"UserCode"});
b.HasIndex( new [] {@"DeviceCode"}).IsUnique( true );
b.HasIndex( new [] {@"Expiration"});
b.ToTable(@"DeviceCodes");
});
            // Persisted grants are keyed by the string Key. ConsumedTime, Description and
            // SessionId are the three columns Up adds. The index on SubjectId, SessionId and Type
            // is the one Up creates; it sits beside the existing SubjectId, ClientId and Type
            // index and the index on Expiration.
            modelBuilder.Entity(@"IdentityServer4.EntityFramework.Entities.PersistedGrant", b => {
b.Property<string> (@"Key")
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<string> (@"ClientId")
    .IsRequired()
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<DateTime?> (@"ConsumedTime")
    .HasColumnType(@"datetime2");
b.Property<DateTime> (@"CreationTime")
    .HasColumnType(@"datetime2");
b.Property<string> (@"Data")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)")
    .HasMaxLength(50000);
b.Property<string> (@"Description")
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<DateTime?> (@"Expiration")
    .HasColumnType(@"datetime2");
b.Property<string> (@"SessionId")
    .HasColumnType(@"nvarchar(100)")
    .HasMaxLength(100);
b.Property<string> (@"SubjectId")
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<string> (@"Type")
    .IsRequired()
    .HasColumnType(@"nvarchar(50)")
    .HasMaxLength(50);
b.HasKey( new [] {@"Key"});
b.HasIndex( new [] {@"Expiration"});
b.HasIndex( new [] {@"SubjectId", @"ClientId", @"Type"});
b.HasIndex( new [] {@"SubjectId", @"SessionId", @"Type"});
b.ToTable(@"PersistedGrants");
});
            // The Identity tables use int keys, matching the <int> type arguments. Each claim,
            // login, role link and token row belongs to an AspNetUsers or AspNetRoles row through
            // the cascading foreign keys declared in the second pass. Role claims are indexed on
            // RoleId so that a role's claims can be fetched without a table scan.
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityRoleClaim<int>", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"ClaimType")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"ClaimValue")
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"RoleId")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"RoleId"});
b.ToTable(@"AspNetRoleClaims");
});
            // User claims have an identity Id key and an index on UserId. ClaimType and ClaimValue
            // are nvarchar(max) and are not indexed.
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityUserClaim<int>", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"ClaimType")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"ClaimValue")
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"UserId")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"UserId"});
b.ToTable(@"AspNetUserClaims");
});
            // Logins are keyed by the pair LoginProvider and ProviderKey, each capped at 128
            // characters. A given external account can therefore be linked to only one user.
            // UserId is indexed separately so that all of a user's logins can be listed.
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityUserLogin<int>", b => {
b.Property<string> (@"LoginProvider")
    .HasColumnType(@"nvarchar(128)")
    .HasMaxLength(128);
b.Property<string> (@"ProviderKey")
    .HasColumnType(@"nvarchar(128)")
    .HasMaxLength(128);
b.Property<string> (@"ProviderDisplayName")
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"UserId")
    .HasColumnType(@"int");
b.HasKey( new [] {@"LoginProvider", @"ProviderKey"});
b.HasIndex( new [] {@"UserId"});
b.ToTable(@"AspNetUserLogins");
});
            // User-role rows are keyed by the pair UserId and RoleId, so a user holds a given role
            // at most once. The extra RoleId index serves queries that start from the role,
            // because UserId is the leading column of the key.
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityUserRole<int>", b => {
b.Property<int> (@"UserId")
    .HasColumnType(@"int");
b.Property<int> (@"RoleId")
    .HasColumnType(@"int");
b.HasKey( new [] {@"UserId", @"RoleId"});
b.HasIndex( new [] {@"RoleId"});
b.ToTable(@"AspNetUserRoles");
});
            // Tokens are keyed by UserId, LoginProvider and Name together, so each user has one
            // value per provider and name. No separate UserId index is needed because UserId
            // already leads the key.
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityUserToken<int>", b => {
b.Property<int> (@"UserId")
    .HasColumnType(@"int");
b.Property<string> (@"LoginProvider")
    .HasColumnType(@"nvarchar(128)")
    .HasMaxLength(128);
b.Property<string> (@"Name")
    .HasColumnType(@"nvarchar(128)")
    .HasMaxLength(128);
b.Property<string> (@"Value")
    .HasColumnType(@"nvarchar(max)");
b.HasKey( new [] {@"UserId", @"LoginProvider", @"Name"});
b.ToTable(@"AspNetUserTokens");
});
            // ConcurrencyStamp is a concurrency token. EF Core adds its original value to the
            // WHERE clause of updates and deletes; if another writer changed the stamp, no row
            // matches and SaveChanges throws DbUpdateConcurrencyException. RoleNameIndex is unique
            // but filtered to non-null NormalizedName, so any number of roles may lack a
            // normalized name while two roles with the same one are rejected.
            modelBuilder.Entity(@"SyveTor.Models.ApplicationRole", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"ConcurrencyStamp")
    .IsConcurrencyToken()
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"Name")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<string> (@"NormalizedName")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"NormalizedName"}).IsUnique().HasFilter(@"[NormalizedName] IS NOT NULL").HasDatabaseName(@"RoleNameIndex");
b.ToTable(@"AspNetRoles");
});
            // EmailIndex is not unique, so at the database level two users may share a
            // NormalizedEmail. UserNameIndex is unique and uses the same non-null filter as the
            // role name index. LockoutEnd is stored as datetimeoffset, which keeps the offset
            // along with the time. ConcurrencyStamp works as it does for roles.
            modelBuilder.Entity(@"SyveTor.Models.ApplicationUser", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"AccessFailedCount")
    .HasColumnType(@"int");
b.Property<string> (@"ConcurrencyStamp")
    .IsConcurrencyToken()
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"Email")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<bool> (@"EmailConfirmed")
    .HasColumnType(@"bit");
b.Property<bool> (@"LockoutEnabled")
    .HasColumnType(@"bit");
b.Property<DateTimeOffset?> (@"LockoutEnd")
    .HasColumnType(@"datetimeoffset");
b.Property<string> (@"NormalizedEmail")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<string> (@"NormalizedUserName")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<string> (@"PasswordHash")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"PhoneNumber")
    .HasColumnType(@"nvarchar(max)");
b.Property<bool> (@"PhoneNumberConfirmed")
    .HasColumnType(@"bit");
b.Property<string> (@"SecurityStamp")
    .HasColumnType(@"nvarchar(max)");
b.Property<bool> (@"TwoFactorEnabled")
    .HasColumnType(@"bit");
b.Property<string> (@"UserName")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"NormalizedEmail"}).HasDatabaseName(@"EmailIndex");
b.HasIndex( new [] {@"NormalizedUserName"}).IsUnique().HasFilter(@"[NormalizedUserName] IS NOT NULL").HasDatabaseName(@"UserNameIndex");
b.ToTable(@"AspNetUsers");
});
            // Name and RefNo each have a unique index, so no two access entries can share a name
            // or a RefNo. Name is limited to 50 characters and RefNo to 32, and both are required.
            // Flag is optional and capped at 20 characters.
            modelBuilder.Entity(@"SyveTor.Shared.Access", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"Flag")
    .HasColumnType(@"nvarchar(20)")
    .HasMaxLength(20);
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(50)")
    .HasMaxLength(50);
b.Property<string> (@"RefNo")
    .IsRequired()
    .HasColumnType(@"nvarchar(32)")
    .HasMaxLength(32);
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"Name"}).IsUnique();
b.HasIndex( new [] {@"RefNo"}).IsUnique();
b.ToTable(@"Access");
});
            // Activity entries map to the ActivityLog table. Action and ObjectType are plain ints.
            // The only relationship is the optional ClientId, and it uses NoAction on delete, so
            // the database rejects deleting a Client that still has entries. ObjectReferenceId has
            // no foreign key, so it is not checked against any table.
            modelBuilder.Entity(@"SyveTor.Shared.ActivityEntry", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"Action")
    .HasColumnType(@"int");
b.Property<int?> (@"ClientId")
    .HasColumnType(@"int");
b.Property<string> (@"CompanyName")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<DateTime> (@"DateTime")
    .HasColumnType(@"datetime2");
b.Property<string> (@"Executor")
    .HasColumnType(@"nvarchar(150)")
    .HasMaxLength(150);
b.Property<string> (@"Message")
    .HasColumnType(@"nvarchar(400)")
    .HasMaxLength(400);
b.Property<int?> (@"ObjectReferenceId")
    .HasColumnType(@"int");
b.Property<int> (@"ObjectType")
    .HasColumnType(@"int");
b.Property<string> (@"PersonName")
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"ClientId"});
b.ToTable(@"ActivityLog");
});
            // AddressBook holds only an Id and ApplicationUserId. ApplicationUserId has no
            // relationship configured in this model, so the database does not check it against
            // AspNetUsers. Persons point at an address book through their optional AddressBookId
            // column.
            modelBuilder.Entity(@"SyveTor.Shared.AddressBook", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"ApplicationUserId")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.ToTable(@"AddressBook");
});
            // The unique index on EventId plus PersonId is filtered to rows that have a PersonId.
            // A person can therefore attend a given event only once, while any number of attendees
            // without a PersonId may share an event. For example, two rows (event 5, person 7) are
            // rejected, but two rows (event 5, NULL) are accepted. The single-column
            // AttendeeTypeId and PersonId indexes serve the foreign keys.
            modelBuilder.Entity(@"SyveTor.Shared.Attendee", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"AttendeeTypeId")
    .HasColumnType(@"int");
b.Property<string> (@"CompanyName")
    .HasColumnType(@"nvarchar(max)");
b.Property<DateTime?> (@"CreatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"CreatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"EventId")
    .HasColumnType(@"int");
b.Property<string> (@"FirstName")
    .HasColumnType(@"nvarchar(max)");
// InvitationDate matches the nullable datetime2 column that Up adds to Attendees.
b.Property<DateTime?> (@"InvitationDate")
    .HasColumnType(@"datetime2");
b.Property<bool> (@"IsPrinted")
    .HasColumnType(@"bit");
b.Property<DateTime?> (@"LastBooking")
    .HasColumnType(@"datetime2");
b.Property<string> (@"LastName")
    .HasColumnType(@"nvarchar(max)");
b.Property<int?> (@"PersonId")
    .HasColumnType(@"int");
b.Property<int> (@"Status")
    .HasColumnType(@"int");
b.Property<DateTime?> (@"UpdatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"UpdatedBy")
    .HasColumnType(@"nvarchar(max)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"AttendeeTypeId"});
b.HasIndex( new [] {@"PersonId"});
b.HasIndex( new [] {@"EventId", @"PersonId"}).IsUnique().HasFilter(@"[PersonId] IS NOT NULL");
b.ToTable(@"Attendees");
});
            // Attendee type names are required, capped at 32 characters and unique.
            // DefaultLayoutId is a required int whose relationship is declared in the second pass,
            // and its index supports that foreign key.
            modelBuilder.Entity(@"SyveTor.Shared.AttendeeType", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<DateTime?> (@"CreatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"CreatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"DefaultLayoutId")
    .HasColumnType(@"int");
b.Property<bool> (@"IsBlocked")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsDefault")
    .HasColumnType(@"bit");
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(32)")
    .HasMaxLength(32);
b.Property<DateTime?> (@"UpdatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"UpdatedBy")
    .HasColumnType(@"nvarchar(max)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"DefaultLayoutId"});
b.HasIndex( new [] {@"Name"}).IsUnique();
b.ToTable(@"AttendeeTypes");
});
            // These rows join attendee types to access entries. Unlike EventAccess, no unique
            // index covers the AccessId and AttendeeTypeId pair, so the same access may be linked
            // to a type more than once. AccessName is required and nvarchar(max), stored next to
            // the foreign key.
            modelBuilder.Entity(@"SyveTor.Shared.AttendeeTypeAccess", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"AccessId")
    .HasColumnType(@"int");
b.Property<string> (@"AccessName")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"AttendeeTypeId")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"AccessId"});
b.HasIndex( new [] {@"AttendeeTypeId"});
b.ToTable(@"AttendeeTypeAccess");
});
            // The alternate key on DocumentId plus AttendeeTypeId becomes a unique constraint, so
            // a document is attached to a given attendee type at most once. The separate
            // AttendeeTypeId index exists because that column is second in the constraint and
            // cannot be sought on by itself.
            modelBuilder.Entity(@"SyveTor.Shared.AttendeeTypeDocument", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"AttendeeTypeId")
    .HasColumnType(@"int");
b.Property<int> (@"DocumentId")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasAlternateKey( new [] {@"DocumentId", @"AttendeeTypeId"});
b.HasIndex( new [] {@"AttendeeTypeId"});
b.ToTable(@"AttendeeTypeDocument");
});
            // Each badge carries a uniqueidentifier BadgeNumber, which has no index. AttendeeId
            // and PersonId each have a unique index filtered to non-null values, and these indexes
            // enforce the one-to-one relationships declared below. An attendee or a person can own
            // at most one badge, while any number of badges can have neither set.
            modelBuilder.Entity(@"SyveTor.Shared.Badge", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int?> (@"AttendeeId")
    .HasColumnType(@"int");
b.Property<Guid> (@"BadgeNumber")
    .HasColumnType(@"uniqueidentifier");
b.Property<DateTime?> (@"CreatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"CreatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"ExternalBadgeRef")
    .HasColumnType(@"nvarchar(40)")
    .HasMaxLength(40);
b.Property<string> (@"ExternalPersonRef")
    .HasColumnType(@"nvarchar(40)")
    .HasMaxLength(40);
b.Property<bool> (@"IsActive")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsBlocked")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsReusable")
    .HasColumnType(@"bit");
b.Property<int?> (@"PersonId")
    .HasColumnType(@"int");
b.Property<int?> (@"PrintLayoutId")
    .IsRequired()
    .HasColumnType(@"int");
b.Property<DateTime?> (@"UpdatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"UpdatedBy")
    .HasColumnType(@"nvarchar(max)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"AttendeeId"}).IsUnique().HasFilter(@"[AttendeeId] IS NOT NULL");
b.HasIndex( new [] {@"PersonId"}).IsUnique().HasFilter(@"[PersonId] IS NOT NULL");
b.HasIndex( new [] {@"PrintLayoutId"});
b.ToTable(@"Badges");
});
            // Each change entry records one field's old and new value, both capped at 128
            // characters, against an ObjectType and ObjectReference pair. There is no foreign key,
            // so ObjectReference is not checked against any table. Entries remain after the
            // objects they describe are deleted. FieldName and User are required and limited to 32
            // characters.
            modelBuilder.Entity(@"SyveTor.Shared.ChangeEntry", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"Action")
    .HasColumnType(@"int");
b.Property<string> (@"FieldName")
    .IsRequired()
    .HasColumnType(@"nvarchar(32)")
    .HasMaxLength(32);
b.Property<string> (@"NewValue")
    .HasColumnType(@"nvarchar(128)")
    .HasMaxLength(128);
b.Property<int> (@"ObjectReference")
    .HasColumnType(@"int");
b.Property<int> (@"ObjectType")
    .HasColumnType(@"int");
b.Property<string> (@"OldValue")
    .HasColumnType(@"nvarchar(128)")
    .HasMaxLength(128);
b.Property<DateTime> (@"Timestamp")
    .HasColumnType(@"datetime2");
b.Property<string> (@"User")
    .IsRequired()
    .HasColumnType(@"nvarchar(32)")
    .HasMaxLength(32);
b.HasKey( new [] {@"Id"});
b.ToTable(@"ChangeLog");
});
            // Client names are required and capped at 64 characters, with no unique index.
            modelBuilder.Entity(@"SyveTor.Shared.Client", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(64)")
    .HasMaxLength(64);
b.HasKey( new [] {@"Id"});
b.ToTable(@"Clients");
// HasData seeds a Client with Id 1 named Default. Because seed rows are part of the model,
// changing or removing this entry later makes the migrations tooling emit matching update or
// delete operations in the next migration.
b.HasData(
    new { Id = 1, Name = @"Default" });
});
            // Company names are required, capped at 256 characters and unique. IsBlocked and
            // IsDeleted are plain bit columns. ClientId and CountryId are optional foreign keys,
            // indexed for their NoAction relationships below.
            modelBuilder.Entity(@"SyveTor.Shared.Company", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"Address")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<string> (@"City")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<int?> (@"ClientId")
    .HasColumnType(@"int");
b.Property<int?> (@"CountryId")
    .HasColumnType(@"int");
b.Property<DateTime?> (@"CreatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"CreatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<bool> (@"IsBlocked")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsDeleted")
    .HasColumnType(@"bit");
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<DateTime?> (@"UpdatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"UpdatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"ZipCode")
    .HasColumnType(@"nvarchar(20)")
    .HasMaxLength(20);
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"ClientId"});
b.HasIndex( new [] {@"CountryId"});
b.HasIndex( new [] {@"Name"}).IsUnique();
b.ToTable(@"Companies");
});
            // Config stores key and value pairs per scope. Keys are limited to 32 characters and
            // values to 256.
            modelBuilder.Entity(@"SyveTor.Shared.Config", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"ConfigScope")
    .HasColumnType(@"int");
b.Property<string> (@"Key")
    .IsRequired()
    .HasColumnType(@"nvarchar(32)")
    .HasMaxLength(32);
b.Property<string> (@"Value")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.HasKey( new [] {@"Id"});
// The unique index on Key plus ConfigScope allows each key once per scope. For example, Key "A"
// may exist with scope 0 and again with scope 1, but a second "A" in scope 0 is rejected.
b.HasIndex( new [] {@"Key", @"ConfigScope"}).IsUnique();
b.ToTable(@"Config");
});
            // Name is nvarchar(450), which is 900 bytes. That keeps the unique index key within
            // SQL Server's 900-byte limit for index keys. Direction and Frequency are stored as
            // plain ints. AttendeeTypeId is optional and indexed for its NoAction relationship.
            modelBuilder.Entity(@"SyveTor.Shared.ControlTask", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int?> (@"AttendeeTypeId")
    .HasColumnType(@"int");
b.Property<int> (@"Direction")
    .HasColumnType(@"int");
b.Property<int> (@"Frequency")
    .HasColumnType(@"int");
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(450)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"AttendeeTypeId"});
b.HasIndex( new [] {@"Name"}).IsUnique();
b.ToTable(@"ControlTasks");
});
            // Countries have two unique indexes. IsoName is required and capped at 3 characters,
            // and Name is required and nvarchar(450). No two countries may share either value.
            modelBuilder.Entity(@"SyveTor.Shared.Country", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<bool> (@"IsBlocked")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsDefault")
    .HasColumnType(@"bit");
b.Property<string> (@"IsoName")
    .IsRequired()
    .HasColumnType(@"nvarchar(3)")
    .HasMaxLength(3);
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(450)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"IsoName"}).IsUnique();
b.HasIndex( new [] {@"Name"}).IsUnique();
b.ToTable(@"Countries");
// Every seeded country has an explicit Id, and IsBlocked and IsDefault are both false, so no
// country starts as the default. The Ids are not consecutive and do not come from the identity
// sequence. EF Core's SQL Server provider turns on IDENTITY_INSERT around seed inserts, so these
// values are stored as given. A new entry must not repeat an existing Name or IsoName, because
// both are unique.
b.HasData(
    new { Id = 4, IsBlocked = false, IsDefault = false, IsoName = @"AFG", Name = @"Afghanistan" }, 
    new { Id = 818, IsBlocked = false, IsDefault = false, IsoName = @"EGY", Name = @"Ägypten" }, 
    new { Id = 8, IsBlocked = false, IsDefault = false, IsoName = @"ALB", Name = @"Albanien" }, 
    new { Id = 12, IsBlocked = false, IsDefault = false, IsoName = @"DZA", Name = @"Algerien" }, 
    new { Id = 850, IsBlocked = false, IsDefault = false, IsoName = @"VIR", Name = @"Amerikanische Jungferninseln" }, 
    new { Id = 16, IsBlocked = false, IsDefault = false, IsoName = @"ASM", Name = @"Amerikanisch-Samoa" }, 
    new { Id = 20, IsBlocked = false, IsDefault = false, IsoName = @"AND", Name = @"Andorra" }, 
    new { Id = 24, IsBlocked = false, IsDefault = false, IsoName = @"AGO", Name = @"Angola" }, 
    new { Id = 660, IsBlocked = false, IsDefault = false, IsoName = @"AIA", Name = @"Anguilla" }, 
    new { Id = 28, IsBlocked = false, IsDefault = false, IsoName = @"ATG", Name = @"Antigua und Barbuda" }, 
    new { Id = 226, IsBlocked = false, IsDefault = false, IsoName = @"GNQ", Name = @"Äquatorialguinea" }, 
    new { Id = 32, IsBlocked = false, IsDefault = false, IsoName = @"ARG", Name = @"Argentinien" }, 
    new { Id = 51, IsBlocked = false, IsDefault = false, IsoName = @"ARM", Name = @"Armenien" }, 
    new { Id = 533, IsBlocked = false, IsDefault = false, IsoName = @"ABW", Name = @"Aruba" }, 
    new { Id = 31, IsBlocked = false, IsDefault = false, IsoName = @"AZE", Name = @"Aserbaidschan" }, 
    new { Id = 231, IsBlocked = false, IsDefault = false, IsoName = @"ETH", Name = @"Äthiopien" }, 
    new { Id = 36, IsBlocked = false, IsDefault = false, IsoName = @"AUS", Name = @"Australien" }, 
    new { Id = 44, IsBlocked = false, IsDefault = false, IsoName = @"BHS", Name = @"Bahamas" }, 
    new { Id = 48, IsBlocked = false, IsDefault = false, IsoName = @"BHR", Name = @"Bahrain" }, 
    new { Id = 50, IsBlocked = false, IsDefault = false, IsoName = @"BGD", Name = @"Bangladesch" }, 
    new { Id = 52, IsBlocked = false, IsDefault = false, IsoName = @"BRB", Name = @"Barbados" }, 
    new { Id = 112, IsBlocked = false, IsDefault = false, IsoName = @"BLR", Name = @"Belarus" }, 
    new { Id = 56, IsBlocked = false, IsDefault = false, IsoName = @"BEL", Name = @"Belgien" }, 
    new { Id = 84, IsBlocked = false, IsDefault = false, IsoName = @"BLZ", Name = @"Belize" }, 
    new { Id = 204, IsBlocked = false, IsDefault = false, IsoName = @"BEN", Name = @"Benin" }, 
    new { Id = 60, IsBlocked = false, IsDefault = false, IsoName = @"BMU", Name = @"Bermuda" }, 
    new { Id = 64, IsBlocked = false, IsDefault = false, IsoName = @"BTN", Name = @"Bhutan" }, 
    new { Id = 68, IsBlocked = false, IsDefault = false, IsoName = @"BOL", Name = @"Bolivien" }, 
    new { Id = 70, IsBlocked = false, IsDefault = false, IsoName = @"BIH", Name = @"Bosnien und Herzegowina" }, 
    new { Id = 72, IsBlocked = false, IsDefault = false, IsoName = @"BWA", Name = @"Botsuana" }, 
    new { Id = 76, IsBlocked = false, IsDefault = false, IsoName = @"BRA", Name = @"Brasilien" }, 
    new { Id = 92, IsBlocked = false, IsDefault = false, IsoName = @"VGB", Name = @"Britische Jungferninseln" }, 
    new { Id = 96, IsBlocked = false, IsDefault = false, IsoName = @"BRN", Name = @"Brunei Darussalam" }, 
    new { Id = 100, IsBlocked = false, IsDefault = false, IsoName = @"BGR", Name = @"Bulgarien" }, 
    new { Id = 854, IsBlocked = false, IsDefault = false, IsoName = @"BFA", Name = @"Burkina Faso" }, 
    new { Id = 108, IsBlocked = false, IsDefault = false, IsoName = @"BDI", Name = @"Burundi" }, 
    new { Id = 132, IsBlocked = false, IsDefault = false, IsoName = @"CPV", Name = @"Cabo Verde" }, 
    new { Id = 152, IsBlocked = false, IsDefault = false, IsoName = @"CHL", Name = @"Chile" }, 
    new { Id = 156, IsBlocked = false, IsDefault = false, IsoName = @"CHN", Name = @"China" }, 
    new { Id = 184, IsBlocked = false, IsDefault = false, IsoName = @"COK", Name = @"Cookinseln" }, 
    new { Id = 188, IsBlocked = false, IsDefault = false, IsoName = @"CRI", Name = @"Costa Rica" }, 
    new { Id = 384, IsBlocked = false, IsDefault = false, IsoName = @"CIV", Name = @"Côte d'Ivoire" }, 
    new { Id = 208, IsBlocked = false, IsDefault = false, IsoName = @"DNK", Name = @"Dänemark" }, 
    new { Id = 276, IsBlocked = false, IsDefault = false, IsoName = @"DEU", Name = @"Deutschland" }, 
    new { Id = 212, IsBlocked = false, IsDefault = false, IsoName = @"DMA", Name = @"Dominica" }, 
    new { Id = 214, IsBlocked = false, IsDefault = false, IsoName = @"DOM", Name = @"Dominikanische Republik" }, 
    new { Id = 262, IsBlocked = false, IsDefault = false, IsoName = @"DJI", Name = @"Dschibuti" }, 
    new { Id = 218, IsBlocked = false, IsDefault = false, IsoName = @"ECU", Name = @"Ecuador" }, 
    new { Id = 222, IsBlocked = false, IsDefault = false, IsoName = @"SLV", Name = @"El Salvador" }, 
    new { Id = 232, IsBlocked = false, IsDefault = false, IsoName = @"ERI", Name = @"Eritrea" }, 
    new { Id = 233, IsBlocked = false, IsDefault = false, IsoName = @"EST", Name = @"Estland" }, 
    new { Id = 748, IsBlocked = false, IsDefault = false, IsoName = @"SWZ", Name = @"Eswatini" }, 
    new { Id = 238, IsBlocked = false, IsDefault = false, IsoName = @"FLK", Name = @"Falklandinseln" }, 
    new { Id = 234, IsBlocked = false, IsDefault = false, IsoName = @"FRO", Name = @"Färöer" }, 
    new { Id = 242, IsBlocked = false, IsDefault = false, IsoName = @"FJI", Name = @"Fidschi" }, 
    new { Id = 246, IsBlocked = false, IsDefault = false, IsoName = @"FIN", Name = @"Finnland" }, 
    new { Id = 250, IsBlocked = false, IsDefault = false, IsoName = @"FRA", Name = @"Frankreich" }, 
    new { Id = 254, IsBlocked = false, IsDefault = false, IsoName = @"GUF", Name = @"Französisch-Guayana" }, 
    new { Id = 258, IsBlocked = false, IsDefault = false, IsoName = @"PYF", Name = @"Französisch-Polynesien" }, 
    new { Id = 266, IsBlocked = false, IsDefault = false, IsoName = @"GAB", Name = @"Gabun" }, 
    new { Id = 270, IsBlocked = false, IsDefault = false, IsoName = @"GMB", Name = @"Gambia" }, 
    new { Id = 275, IsBlocked = false, IsDefault = false, IsoName = @"PSE", Name = @"Gazastreifen" }, 
    new { Id = 268, IsBlocked = false, IsDefault = false, IsoName = @"GEO", Name = @"Georgien" }, 
    new { Id = 288, IsBlocked = false, IsDefault = false, IsoName = @"GHA", Name = @"Ghana" }, 
    new { Id = 292, IsBlocked = false, IsDefault = false, IsoName = @"GIB", Name = @"Gibraltar" }, 
    new { Id = 308, IsBlocked = false, IsDefault = false, IsoName = @"GRD", Name = @"Grenada" }, 
    new { Id = 300, IsBlocked = false, IsDefault = false, IsoName = @"GRC", Name = @"Griechenland" }, 
    new { Id = 304, IsBlocked = false, IsDefault = false, IsoName = @"GRL", Name = @"Grönland" }, 
    new { Id = 826, IsBlocked = false, IsDefault = false, IsoName = @"GBR", Name = @"Großbritannien" }, 
    new { Id = 312, IsBlocked = false, IsDefault = false, IsoName = @"GLP", Name = @"Guadeloupe" }, 
    new { Id = 316, IsBlocked = false, IsDefault = false, IsoName = @"GUM", Name = @"Guam" }, 
    new { Id = 320, IsBlocked = false, IsDefault = false, IsoName = @"GTM", Name = @"Guatemala" }, 
    new { Id = 831, IsBlocked = false, IsDefault = false, IsoName = @"GGY", Name = @"Guernsey" }, 
    new { Id = 324, IsBlocked = false, IsDefault = false, IsoName = @"GIN", Name = @"Guinea" }, 
    new { Id = 624, IsBlocked = false, IsDefault = false, IsoName = @"GNB", Name = @"Guinea-Bissau" }, 
    new { Id = 328, IsBlocked = false, IsDefault = false, IsoName = @"GUY", Name = @"Guyana" }, 
    new { Id = 332, IsBlocked = false, IsDefault = false, IsoName = @"HTI", Name = @"Haiti" }, 
    new { Id = 340, IsBlocked = false, IsDefault = false, IsoName = @"HND", Name = @"Honduras" }, 
    new { Id = 344, IsBlocked = false, IsDefault = false, IsoName = @"HKG", Name = @"Hongkong" }, 
    new { Id = 356, IsBlocked = false, IsDefault = false, IsoName = @"IND", Name = @"Indien" }, 
    new { Id = 360, IsBlocked = false, IsDefault = false, IsoName = @"IDN", Name = @"Indonesien" }, 
    new { Id = 833, IsBlocked = false, IsDefault = false, IsoName = @"IMN", Name = @"Insel Man" }, 
    new { Id = 368, IsBlocked = false, IsDefault = false, IsoName = @"IRQ", Name = @"Irak" }, 
    new { Id = 364, IsBlocked = false, IsDefault = false, IsoName = @"IRN", Name = @"Iran" }, 
    new { Id = 372, IsBlocked = false, IsDefault = false, IsoName = @"IRL", Name = @"Irland" }, 
    new { Id = 352, IsBlocked = false, IsDefault = false, IsoName = @"ISL", Name = @"Island" }, 
    new { Id = 376, IsBlocked = false, IsDefault = false, IsoName = @"ISR", Name = @"Israel" }, 
    new { Id = 380, IsBlocked = false, IsDefault = false, IsoName = @"ITA", Name = @"Italien" }, 
    new { Id = 388, IsBlocked = false, IsDefault = false, IsoName = @"JAM", Name = @"Jamaika" }, 
    new { Id = 392, IsBlocked = false, IsDefault = false, IsoName = @"JPN", Name = @"Japan" }, 
    new { Id = 887, IsBlocked = false, IsDefault = false, IsoName = @"YEM", Name = @"Jemen" }, 
    new { Id = 832, IsBlocked = false, IsDefault = false, IsoName = @"JEY", Name = @"Jersey" }, 
    new { Id = 400, IsBlocked = false, IsDefault = false, IsoName = @"JOR", Name = @"Jordanien" }, 
    new { Id = 136, IsBlocked = false, IsDefault = false, IsoName = @"CYM", Name = @"Kaimaninseln" }, 
    new { Id = 116, IsBlocked = false, IsDefault = false, IsoName = @"KHM", Name = @"Kambodscha" }, 
    new { Id = 120, IsBlocked = false, IsDefault = false, IsoName = @"CMR", Name = @"Kamerun" }, 
    new { Id = 124, IsBlocked = false, IsDefault = false, IsoName = @"CAN", Name = @"Kanada" }, 
    new { Id = 398, IsBlocked = false, IsDefault = false, IsoName = @"KAZ", Name = @"Kasachstan" }, 
    new { Id = 634, IsBlocked = false, IsDefault = false, IsoName = @"QAT", Name = @"Katar" }, 
    new { Id = 404, IsBlocked = false, IsDefault = false, IsoName = @"KEN", Name = @"Kenia" }, 
    new { Id = 417, IsBlocked = false, IsDefault = false, IsoName = @"KGZ", Name = @"Kirgisistan" }, 
    new { Id = 296, IsBlocked = false, IsDefault = false, IsoName = @"KIR", Name = @"Kiribati" }, 
    new { Id = 166, IsBlocked = false, IsDefault = false, IsoName = @"CCK", Name = @"Kokosinseln (Keelinginseln)" }, 
    new { Id = 170, IsBlocked = false, IsDefault = false, IsoName = @"COL", Name = @"Kolumbien" }, 
    new { Id = 174, IsBlocked = false, IsDefault = false, IsoName = @"COM", Name = @"Komoren" }, 
    new { Id = 178, IsBlocked = false, IsDefault = false, IsoName = @"COG", Name = @"Kongo" }, 
    new { Id = 180, IsBlocked = false, IsDefault = false, IsoName = @"COD", Name = @"Kongo, Demokratische Republik" }, 
    new { Id = 408, IsBlocked = false, IsDefault = false, IsoName = @"PRK", Name = @"Korea, Demokratische Volksrepublik" }, 
    new { Id = 410, IsBlocked = false, IsDefault = false, IsoName = @"KOR", Name = @"Korea, Republik" }, 
    new { Id = 191, IsBlocked = false, IsDefault = false, IsoName = @"HRV", Name = @"Kroatien" }, 
    new { Id = 192, IsBlocked = false, IsDefault = false, IsoName = @"CUB", Name = @"Kuba" }, 
    new { Id = 414, IsBlocked = false, IsDefault = false, IsoName = @"KWT", Name = @"Kuwait" }, 
    new { Id = 418, IsBlocked = false, IsDefault = false, IsoName = @"LAO", Name = @"Laos" }, 
    new { Id = 426, IsBlocked = false, IsDefault = false, IsoName = @"LSO", Name = @"Lesotho" }, 
    new { Id = 428, IsBlocked = false, IsDefault = false, IsoName = @"LVA", Name = @"Lettland" }, 
    new { Id = 422, IsBlocked = false, IsDefault = false, IsoName = @"LBN", Name = @"Libanon" }, 
    new { Id = 430, IsBlocked = false, IsDefault = false, IsoName = @"LBR", Name = @"Liberia" }, 
    new { Id = 434, IsBlocked = false, IsDefault = false, IsoName = @"LBY", Name = @"Libyen" }, 
    new { Id = 438, IsBlocked = false, IsDefault = false, IsoName = @"LIE", Name = @"Liechtenstein" }, 
    new { Id = 440, IsBlocked = false, IsDefault = false, IsoName = @"LTU", Name = @"Litauen" }, 
    new { Id = 442, IsBlocked = false, IsDefault = false, IsoName = @"LUX", Name = @"Luxemburg" }, 
    new { Id = 446, IsBlocked = false, IsDefault = false, IsoName = @"MAC", Name = @"Macau" }, 
    new { Id = 450, IsBlocked = false, IsDefault = false, IsoName = @"MDG", Name = @"Madagaskar" }, 
    new { Id = 454, IsBlocked = false, IsDefault = false, IsoName = @"MWI", Name = @"Malawi" }, 
    new { Id = 458, IsBlocked = false, IsDefault = false, IsoName = @"MYS", Name = @"Malaysia" }, 
    new { Id = 462, IsBlocked = false, IsDefault = false, IsoName = @"MDV", Name = @"Malediven" }, 
    new { Id = 466, IsBlocked = false, IsDefault = false, IsoName = @"MLI", Name = @"Mali" }, 
    new { Id = 470, IsBlocked = false, IsDefault = false, IsoName = @"MLT", Name = @"Malta" }, 
    new { Id = 504, IsBlocked = false, IsDefault = false, IsoName = @"MAR", Name = @"Marokko" }, 
    new { Id = 584, IsBlocked = false, IsDefault = false, IsoName = @"MHL", Name = @"Marshallinseln" }, 
    new { Id = 474, IsBlocked = false, IsDefault = false, IsoName = @"MTQ", Name = @"Martinique" }, 
    new { Id = 478, IsBlocked = false, IsDefault = false, IsoName = @"MRT", Name = @"Mauretanien" }, 
    new { Id = 480, IsBlocked = false, IsDefault = false, IsoName = @"MUS", Name = @"Mauritius" }, 
    new { Id = 175, IsBlocked = false, IsDefault = false, IsoName = @"MYT", Name = @"Mayotte" }, 
    new { Id = 484, IsBlocked = false, IsDefault = false, IsoName = @"MEX", Name = @"Mexiko" }, 
    new { Id = 583, IsBlocked = false, IsDefault = false, IsoName = @"FSM", Name = @"Mikronesien" }, 
    new { Id = 498, IsBlocked = false, IsDefault = false, IsoName = @"MDA", Name = @"Moldau" }, 
    new { Id = 492, IsBlocked = false, IsDefault = false, IsoName = @"MCO", Name = @"Monaco" }, 
    new { Id = 496, IsBlocked = false, IsDefault = false, IsoName = @"MNG", Name = @"Mongolei" }, 
    new { Id = 499, IsBlocked = false, IsDefault = false, IsoName = @"MNE", Name = @"Montenegro" }, 
    new { Id = 500, IsBlocked = false, IsDefault = false, IsoName = @"MSR", Name = @"Montserrat" }, 
    new { Id = 508, IsBlocked = false, IsDefault = false, IsoName = @"MOZ", Name = @"Mosambik" }, 
    new { Id = 104, IsBlocked = false, IsDefault = false, IsoName = @"MMR", Name = @"Myanmar" }, 
    new { Id = 516, IsBlocked = false, IsDefault = false, IsoName = @"NAM", Name = @"Namibia" }, 
    new { Id = 520, IsBlocked = false, IsDefault = false, IsoName = @"NRU", Name = @"Nauru" }, 
    new { Id = 524, IsBlocked = false, IsDefault = false, IsoName = @"NPL", Name = @"Nepal" }, 
    new { Id = 540, IsBlocked = false, IsDefault = false, IsoName = @"NCL", Name = @"Neukaledonien" }, 
    new { Id = 554, IsBlocked = false, IsDefault = false, IsoName = @"NZL", Name = @"Neuseeland" }, 
    new { Id = 558, IsBlocked = false, IsDefault = false, IsoName = @"NIC", Name = @"Nicaragua" }, 
    new { Id = 528, IsBlocked = false, IsDefault = false, IsoName = @"NLD", Name = @"Niederlande" }, 
    new { Id = 562, IsBlocked = false, IsDefault = false, IsoName = @"NER", Name = @"Niger" }, 
    new { Id = 566, IsBlocked = false, IsDefault = false, IsoName = @"NGA", Name = @"Nigeria" }, 
    new { Id = 570, IsBlocked = false, IsDefault = false, IsoName = @"NIU", Name = @"Niue" }, 
    new { Id = 580, IsBlocked = false, IsDefault = false, IsoName = @"MNP", Name = @"Nördliche Marianen" }, 
    new { Id = 807, IsBlocked = false, IsDefault = false, IsoName = @"MKD", Name = @"Nordmazedonien" }, 
    new { Id = 574, IsBlocked = false, IsDefault = false, IsoName = @"NFK", Name = @"Norfolkinsel" }, 
    new { Id = 578, IsBlocked = false, IsDefault = false, IsoName = @"NOR", Name = @"Norwegen" }, 
    new { Id = 512, IsBlocked = false, IsDefault = false, IsoName = @"OMN", Name = @"Oman" }, 
    new { Id = 40, IsBlocked = false, IsDefault = false, IsoName = @"AUT", Name = @"Österreich" }, 
    new { Id = 586, IsBlocked = false, IsDefault = false, IsoName = @"PAK", Name = @"Pakistan" }, 
    new { Id = 585, IsBlocked = false, IsDefault = false, IsoName = @"PLW", Name = @"Palau" }, 
    new { Id = 591, IsBlocked = false, IsDefault = false, IsoName = @"PAN", Name = @"Panama" }, 
    new { Id = 598, IsBlocked = false, IsDefault = false, IsoName = @"PNG", Name = @"Papua-Neuguinea" }, 
    new { Id = 600, IsBlocked = false, IsDefault = false, IsoName = @"PRY", Name = @"Paraguay" }, 
    new { Id = 604, IsBlocked = false, IsDefault = false, IsoName = @"PER", Name = @"Peru" }, 
    new { Id = 608, IsBlocked = false, IsDefault = false, IsoName = @"PHL", Name = @"Philippinen" }, 
    new { Id = 612, IsBlocked = false, IsDefault = false, IsoName = @"PCN", Name = @"Pitcairninseln" }, 
    new { Id = 616, IsBlocked = false, IsDefault = false, IsoName = @"POL", Name = @"Polen" }, 
    new { Id = 620, IsBlocked = false, IsDefault = false, IsoName = @"PRT", Name = @"Portugal" }, 
    new { Id = 630, IsBlocked = false, IsDefault = false, IsoName = @"PRI", Name = @"Puerto Rico" }, 
    new { Id = 638, IsBlocked = false, IsDefault = false, IsoName = @"REU", Name = @"Réunion" }, 
    new { Id = 646, IsBlocked = false, IsDefault = false, IsoName = @"RWA", Name = @"Ruanda" }, 
    new { Id = 642, IsBlocked = false, IsDefault = false, IsoName = @"ROU", Name = @"Rumänien" }, 
    new { Id = 643, IsBlocked = false, IsDefault = false, IsoName = @"RUS", Name = @"Russische Föderation" }, 
    new { Id = 663, IsBlocked = false, IsDefault = false, IsoName = @"MAF", Name = @"Saint-Martin" }, 
    new { Id = 90, IsBlocked = false, IsDefault = false, IsoName = @"SLB", Name = @"Salomonen" }, 
    new { Id = 894, IsBlocked = false, IsDefault = false, IsoName = @"ZMB", Name = @"Sambia" }, 
    new { Id = 882, IsBlocked = false, IsDefault = false, IsoName = @"WSM", Name = @"Samoa" }, 
    new { Id = 674, IsBlocked = false, IsDefault = false, IsoName = @"SMR", Name = @"San Marino" }, 
    new { Id = 678, IsBlocked = false, IsDefault = false, IsoName = @"STP", Name = @"São Tomé und Príncipe" }, 
    new { Id = 682, IsBlocked = false, IsDefault = false, IsoName = @"SAU", Name = @"Saudi-Arabien" }, 
    new { Id = 752, IsBlocked = false, IsDefault = false, IsoName = @"SWE", Name = @"Schweden" }, 
    new { Id = 756, IsBlocked = false, IsDefault = false, IsoName = @"CHE", Name = @"Schweiz" }, 
    new { Id = 686, IsBlocked = false, IsDefault = false, IsoName = @"SEN", Name = @"Senegal" }, 
    new { Id = 688, IsBlocked = false, IsDefault = false, IsoName = @"SRB", Name = @"Serbien" }, 
    new { Id = 690, IsBlocked = false, IsDefault = false, IsoName = @"SYC", Name = @"Seychellen" }, 
    new { Id = 694, IsBlocked = false, IsDefault = false, IsoName = @"SLE", Name = @"Sierra Leone" }, 
    new { Id = 716, IsBlocked = false, IsDefault = false, IsoName = @"ZWE", Name = @"Simbabwe" }, 
    new { Id = 702, IsBlocked = false, IsDefault = false, IsoName = @"SGP", Name = @"Singapur" }, 
    new { Id = 703, IsBlocked = false, IsDefault = false, IsoName = @"SVK", Name = @"Slowakei" }, 
    new { Id = 705, IsBlocked = false, IsDefault = false, IsoName = @"SVN", Name = @"Slowenien" }, 
    new { Id = 706, IsBlocked = false, IsDefault = false, IsoName = @"SOM", Name = @"Somalia" }, 
    new { Id = 724, IsBlocked = false, IsDefault = false, IsoName = @"ESP", Name = @"Spanien" }, 
    new { Id = 744, IsBlocked = false, IsDefault = false, IsoName = @"SJM", Name = @"Spitzbergen" }, 
    new { Id = 144, IsBlocked = false, IsDefault = false, IsoName = @"LKA", Name = @"Sri Lanka" }, 
    new { Id = 652, IsBlocked = false, IsDefault = false, IsoName = @"BLM", Name = @"St. Barthélemy" }, 
    new { Id = 659, IsBlocked = false, IsDefault = false, IsoName = @"KNA", Name = @"St. Kitts und Nevis" }, 
    new { Id = 662, IsBlocked = false, IsDefault = false, IsoName = @"LCA", Name = @"St. Lucia" }, 
    new { Id = 666, IsBlocked = false, IsDefault = false, IsoName = @"SPM", Name = @"St. Pierre und Miquelon" }, 
    new { Id = 670, IsBlocked = false, IsDefault = false, IsoName = @"VCT", Name = @"St. Vincent und die Grenadinen" }, 
    new { Id = 710, IsBlocked = false, IsDefault = false, IsoName = @"ZAF", Name = @"Südafrika" }, 
    new { Id = 729, IsBlocked = false, IsDefault = false, IsoName = @"SDN", Name = @"Sudan" }, 
    new { Id = 239, IsBlocked = false, IsDefault = false, IsoName = @"SGS", Name = @"Südgeorgien und die Südlichen Sandwichinseln" }, 
    new { Id = 728, IsBlocked = false, IsDefault = false, IsoName = @"SSD", Name = @"Südsudan" }, 
    new { Id = 740, IsBlocked = false, IsDefault = false, IsoName = @"SUR", Name = @"Suriname" }, 
    new { Id = 760, IsBlocked = false, IsDefault = false, IsoName = @"SYR", Name = @"Syrien" }, 
    new { Id = 762, IsBlocked = false, IsDefault = false, IsoName = @"TJK", Name = @"Tadschikistan" }, 
    new { Id = 158, IsBlocked = false, IsDefault = false, IsoName = @"TWN", Name = @"Taiwan" }, 
    new { Id = 834, IsBlocked = false, IsDefault = false, IsoName = @"TZA", Name = @"Tansania" }, 
    new { Id = 764, IsBlocked = false, IsDefault = false, IsoName = @"THA", Name = @"Thailand" }, 
    new { Id = 626, IsBlocked = false, IsDefault = false, IsoName = @"TLS", Name = @"Timor-Leste" }, 
    new { Id = 768, IsBlocked = false, IsDefault = false, IsoName = @"TGO", Name = @"Togo" }, 
    new { Id = 772, IsBlocked = false, IsDefault = false, IsoName = @"TKL", Name = @"Tokelau" }, 
    new { Id = 776, IsBlocked = false, IsDefault = false, IsoName = @"TON", Name = @"Tonga" }, 
    new { Id = 780, IsBlocked = false, IsDefault = false, IsoName = @"TTO", Name = @"Trinidad und Tobago" }, 
    new { Id = 148, IsBlocked = false, IsDefault = false, IsoName = @"TCD", Name = @"Tschad" }, 
    new { Id = 203, IsBlocked = false, IsDefault = false, IsoName = @"CZE", Name = @"Tschechische Republik" }, 
    new { Id = 788, IsBlocked = false, IsDefault = false, IsoName = @"TUN", Name = @"Tunesien" }, 
    new { Id = 792, IsBlocked = false, IsDefault = false, IsoName = @"TUR", Name = @"Türkei" }, 
    new { Id = 795, IsBlocked = false, IsDefault = false, IsoName = @"TKM", Name = @"Turkmenistan" }, 
    new { Id = 796, IsBlocked = false, IsDefault = false, IsoName = @"TCA", Name = @"Turks- und Caicosinseln" }, 
    new { Id = 798, IsBlocked = false, IsDefault = false, IsoName = @"TUV", Name = @"Tuvalu" }, 
    new { Id = 800, IsBlocked = false, IsDefault = false, IsoName = @"UGA", Name = @"Uganda" }, 
    new { Id = 804, IsBlocked = false, IsDefault = false, IsoName = @"UKR", Name = @"Ukraine" }, 
    new { Id = 348, IsBlocked = false, IsDefault = false, IsoName = @"HUN", Name = @"Ungarn" }, 
    new { Id = 858, IsBlocked = false, IsDefault = false, IsoName = @"URY", Name = @"Uruguay" }, 
    new { Id = 860, IsBlocked = false, IsDefault = false, IsoName = @"UZB", Name = @"Usbekistan" }, 
    new { Id = 548, IsBlocked = false, IsDefault = false, IsoName = @"VUT", Name = @"Vanuatu" }, 
    new { Id = 336, IsBlocked = false, IsDefault = false, IsoName = @"VAT", Name = @"Vatikanstadt" }, 
    new { Id = 862, IsBlocked = false, IsDefault = false, IsoName = @"VEN", Name = @"Venezuela" }, 
    new { Id = 784, IsBlocked = false, IsDefault = false, IsoName = @"ARE", Name = @"Vereinigte Arabische Emirate" }, 
    new { Id = 840, IsBlocked = false, IsDefault = false, IsoName = @"USA", Name = @"Vereinigte Staaten" }, 
    new { Id = 704, IsBlocked = false, IsDefault = false, IsoName = @"VNM", Name = @"Vietnam" }, 
    new { Id = 876, IsBlocked = false, IsDefault = false, IsoName = @"WLF", Name = @"Wallis und Futuna" }, 
    new { Id = 162, IsBlocked = false, IsDefault = false, IsoName = @"CXR", Name = @"Weihnachtsinsel" }, 
    new { Id = 732, IsBlocked = false, IsDefault = false, IsoName = @"ESH", Name = @"Westsahara" }, 
    new { Id = 140, IsBlocked = false, IsDefault = false, IsoName = @"CAF", Name = @"Zentralafrikanische Republik" }, 
    new { Id = 196, IsBlocked = false, IsDefault = false, IsoName = @"CYP", Name = @"Zypern" });
});
            // Device names are required and capped at 30 characters. Token is optional, limited to
            // 32 characters and not indexed. WelcomeTitle and WelcomeSubtitles allow 250 and 1000
            // characters. Devices have no foreign keys in this model.
            modelBuilder.Entity(@"SyveTor.Shared.Device", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(30)")
    .HasMaxLength(30);
b.Property<int> (@"Role")
    .HasColumnType(@"int");
b.Property<string> (@"Token")
    .HasColumnType(@"nvarchar(32)")
    .HasMaxLength(32);
b.Property<string> (@"WelcomeSubtitles")
    .HasColumnType(@"nvarchar(1000)")
    .HasMaxLength(1000);
b.Property<string> (@"WelcomeTitle")
    .HasColumnType(@"nvarchar(250)")
    .HasMaxLength(250);
b.HasKey( new [] {@"Id"});
b.ToTable(@"Devices");
});
            // Document names are required, capped at 100 characters and unique. Type, ValidityTime
            // and WarningTime are stored as plain ints. The optional ClientId is indexed for the
            // relationship declared in the second pass.
            modelBuilder.Entity(@"SyveTor.Shared.Document", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int?> (@"ClientId")
    .HasColumnType(@"int");
b.Property<bool> (@"IsActive")
    .HasColumnType(@"bit");
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(100)")
    .HasMaxLength(100);
b.Property<int> (@"Type")
    .HasColumnType(@"int");
b.Property<int> (@"ValidityTime")
    .HasColumnType(@"int");
b.Property<int> (@"WarningTime")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"ClientId"});
b.HasIndex( new [] {@"Name"}).IsUnique();
b.ToTable(@"Documents");
});
            // The unique index on DocumentId plus LanguageId allows one file per document per
            // language. For example, document 2 can have one German and one English file, but not
            // two English ones. Both columns are typed int? yet required, so the database columns
            // are NOT NULL.
            modelBuilder.Entity(@"SyveTor.Shared.DocumentFile", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int?> (@"DocumentId")
    .IsRequired()
    .HasColumnType(@"int");
b.Property<string> (@"FileName")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)");
b.Property<bool> (@"IsDeleted")
    .HasColumnType(@"bit");
b.Property<int?> (@"LanguageId")
    .IsRequired()
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"LanguageId"});
b.HasIndex( new [] {@"DocumentId", @"LanguageId"}).IsUnique();
b.ToTable(@"DocumentFiles");
});
            // An event requires both an AttendeeTypeId and a ContactPersonId, and each is indexed
            // for its foreign key. Description is required and capped at 50 characters. StartDate
            // and EndDate are non-nullable datetime2 columns.
            modelBuilder.Entity(@"SyveTor.Shared.Event", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"AttendeeTypeId")
    .HasColumnType(@"int");
b.Property<string> (@"Comment")
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"ContactPersonId")
    .HasColumnType(@"int");
b.Property<DateTime?> (@"CreatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"CreatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"Description")
    .IsRequired()
    .HasColumnType(@"nvarchar(50)")
    .HasMaxLength(50);
b.Property<DateTime> (@"EndDate")
    .HasColumnType(@"datetime2");
b.Property<DateTime> (@"StartDate")
    .HasColumnType(@"datetime2");
b.Property<int> (@"Status")
    .HasColumnType(@"int");
b.Property<DateTime?> (@"UpdatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"UpdatedBy")
    .HasColumnType(@"nvarchar(max)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"AttendeeTypeId"});
b.HasIndex( new [] {@"ContactPersonId"});
b.ToTable(@"Events");
});
            // The unique index on AccessId plus EventId stops the same access from being linked to
            // one event twice. The separate EventId index covers lookups by event, which the
            // composite index cannot seek on because AccessId leads it.
            modelBuilder.Entity(@"SyveTor.Shared.EventAccess", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"AccessId")
    .HasColumnType(@"int");
b.Property<string> (@"AccessName")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"EventId")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"EventId"});
b.HasIndex( new [] {@"AccessId", @"EventId"}).IsUnique();
b.ToTable(@"EventAccess");
});
            // StartTime and EndTime map TimeSpan to SQL Server's time type. That type holds only a
            // time of day, so values must be at least zero and below 24 hours. Days is a plain
            // int. Plans are indexed by EventId and deleted with their event.
            modelBuilder.Entity(@"SyveTor.Shared.EventAccessPlan", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"Days")
    .HasColumnType(@"int");
b.Property<TimeSpan> (@"EndTime")
    .HasColumnType(@"time");
b.Property<int> (@"EventId")
    .HasColumnType(@"int");
b.Property<TimeSpan> (@"StartTime")
    .HasColumnType(@"time");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"EventId"});
b.ToTable(@"EventAccessPlan");
});
            // Identifier is required and unique at nvarchar(450), the widest string that fits the
            // index key limit. Name is nvarchar(max) and not indexed. IsActive, IsFreeField and
            // IsRequired are plain flags.
            modelBuilder.Entity(@"SyveTor.Shared.FieldDefinition", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"Identifier")
    .IsRequired()
    .HasColumnType(@"nvarchar(450)");
b.Property<bool> (@"IsActive")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsFreeField")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsRequired")
    .HasColumnType(@"bit");
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"Type")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"Identifier"}).IsUnique();
b.ToTable(@"FieldDefinition");
});
            // This entry mirrors the table Up creates. IsUsed and IsUpdate are non-nullable bit
            // columns with no database default, so every insert writes their values; a new CLR
            // bool defaults to false. SendDate and UseDate stay NULL until set.
            modelBuilder.Entity(@"SyveTor.Shared.Invitation", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"EventId")
    .HasColumnType(@"int");
b.Property<string> (@"InvitationCode")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)");
b.Property<bool> (@"IsUpdate")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsUsed")
    .HasColumnType(@"bit");
b.Property<int> (@"PersonId")
    .HasColumnType(@"int");
b.Property<DateTime?> (@"SendDate")
    .HasColumnType(@"datetime2");
b.Property<DateTime?> (@"UseDate")
    .HasColumnType(@"datetime2");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"EventId"});
b.HasIndex( new [] {@"PersonId"});
b.ToTable(@"Invitations");
});
            // Jobs are indexed separately on Status and on Type, so each can be filtered alone.
            // SourceId and TargetId are plain ints with no foreign key, and EntitySource and
            // EntityTarget are free strings of up to 50 characters, so the database checks none of
            // them.
            modelBuilder.Entity(@"SyveTor.Shared.Job", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<DateTime?> (@"CreatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"CreatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"EntitySource")
    .HasColumnType(@"nvarchar(50)")
    .HasMaxLength(50);
b.Property<string> (@"EntityTarget")
    .HasColumnType(@"nvarchar(50)")
    .HasMaxLength(50);
b.Property<string> (@"Information")
    .HasColumnType(@"nvarchar(200)")
    .HasMaxLength(200);
b.Property<int> (@"SourceId")
    .HasColumnType(@"int");
b.Property<int> (@"Status")
    .HasColumnType(@"int");
b.Property<int> (@"TargetId")
    .HasColumnType(@"int");
b.Property<int> (@"Type")
    .HasColumnType(@"int");
b.Property<DateTime?> (@"UpdatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"UpdatedBy")
    .HasColumnType(@"nvarchar(max)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"Status"});
b.HasIndex( new [] {@"Type"});
b.ToTable(@"Jobs");
});
            // Language names are required and unique. IsDefault is a plain bit, so nothing in the
            // schema limits how many languages are marked default.
            modelBuilder.Entity(@"SyveTor.Shared.Language", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<bool> (@"IsDefault")
    .HasColumnType(@"bit");
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(450)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"Name"}).IsUnique();
b.ToTable(@"Languages");
});
            // LastName is required and FirstName is optional; both are capped at 100 characters
            // and have non-unique indexes for name searches. The AddressBookId, CompanyId,
            // CountryId and LanguageId foreign keys are optional and each is indexed.
            modelBuilder.Entity(@"SyveTor.Shared.Person", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"Address")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<int?> (@"AddressBookId")
    .HasColumnType(@"int");
b.Property<bool> (@"CanHost")
    .HasColumnType(@"bit");
b.Property<string> (@"City")
    .HasColumnType(@"nvarchar(256)")
    .HasMaxLength(256);
b.Property<int?> (@"CompanyId")
    .HasColumnType(@"int");
b.Property<int?> (@"CountryId")
    .HasColumnType(@"int");
b.Property<DateTime?> (@"CreatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"CreatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"Department")
    .HasColumnType(@"nvarchar(50)")
    .HasMaxLength(50);
b.Property<string> (@"EmailAddress")
    .HasColumnType(@"nvarchar(100)")
    .HasMaxLength(100);
b.Property<string> (@"ExternalPersonRef")
    .HasColumnType(@"nvarchar(40)")
    .HasMaxLength(40);
b.Property<string> (@"FirstName")
    .HasColumnType(@"nvarchar(100)")
    .HasMaxLength(100);
b.Property<DateTime?> (@"ImportDate")
    .HasColumnType(@"datetime2");
b.Property<bool> (@"IsBlocked")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsDeleted")
    .HasColumnType(@"bit");
b.Property<int?> (@"LanguageId")
    .HasColumnType(@"int");
b.Property<DateTime?> (@"LastBooking")
    .HasColumnType(@"datetime2");
b.Property<string> (@"LastName")
    .IsRequired()
    .HasColumnType(@"nvarchar(100)")
    .HasMaxLength(100);
b.Property<string> (@"PhoneNumber")
    .HasColumnType(@"nvarchar(25)")
    .HasMaxLength(25);
b.Property<string> (@"Source")
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"Status")
    .HasColumnType(@"int");
b.Property<string> (@"Title")
    .HasColumnType(@"nvarchar(10)")
    .HasMaxLength(10);
b.Property<DateTime?> (@"UpdatedAt")
    .HasColumnType(@"datetime2");
b.Property<string> (@"UpdatedBy")
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"ZipCode")
    .HasColumnType(@"nvarchar(20)")
    .HasMaxLength(20);
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"AddressBookId"});
b.HasIndex( new [] {@"CompanyId"});
b.HasIndex( new [] {@"CountryId"});
b.HasIndex( new [] {@"FirstName"});
b.HasIndex( new [] {@"LanguageId"});
b.HasIndex( new [] {@"LastName"});
b.ToTable(@"Persons");
});
            // Person documents link a person to a document type, with State, Timestamp and
            // ValidUntil. No unique index covers PersonId and DocumentId together, so a person may
            // hold several rows for the same document.
            modelBuilder.Entity(@"SyveTor.Shared.PersonDocument", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"DocumentId")
    .HasColumnType(@"int");
b.Property<string> (@"FileName")
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"PersonId")
    .HasColumnType(@"int");
b.Property<int> (@"State")
    .HasColumnType(@"int");
b.Property<DateTime> (@"Timestamp")
    .HasColumnType(@"datetime2");
b.Property<DateTime> (@"ValidUntil")
    .HasColumnType(@"datetime2");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"DocumentId"});
b.HasIndex( new [] {@"PersonId"});
b.ToTable(@"PersonDocument");
});
            // Each row stores one free-field value for a person against a field definition. Value
            // is nvarchar(max), and both foreign keys are indexed for their cascading
            // relationships.
            modelBuilder.Entity(@"SyveTor.Shared.PersonFields", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int> (@"FieldDefinitionId")
    .HasColumnType(@"int");
b.Property<int> (@"PersonId")
    .HasColumnType(@"int");
b.Property<string> (@"Value")
    .HasColumnType(@"nvarchar(max)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"FieldDefinitionId"});
b.HasIndex( new [] {@"PersonId"});
b.ToTable(@"PersonFields");
});
            // FileName and Name are both required and unique, so two layouts cannot share a name
            // or a file. Type is indexed for filtering layouts by kind.
            modelBuilder.Entity(@"SyveTor.Shared.PrintLayout", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<string> (@"FileName")
    .IsRequired()
    .HasColumnType(@"nvarchar(450)");
b.Property<bool> (@"IsDefault")
    .HasColumnType(@"bit");
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(450)");
b.Property<int> (@"Type")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"FileName"}).IsUnique();
b.HasIndex( new [] {@"Name"}).IsUnique();
b.HasIndex( new [] {@"Type"});
b.ToTable(@"PrintLayouts");
});
            // Printers have required Name and PrinterName strings, both nvarchar(max) and not
            // indexed. Workplaces refer to printers twice, once for badges and once for reports.
            modelBuilder.Entity(@"SyveTor.Shared.Printer", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<bool> (@"IsBlocked")
    .HasColumnType(@"bit");
b.Property<bool> (@"IsDeactivated")
    .HasColumnType(@"bit");
b.Property<string> (@"Name")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)");
b.Property<string> (@"PrinterName")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)");
b.Property<int> (@"Type")
    .HasColumnType(@"int");
b.HasKey( new [] {@"Id"});
b.ToTable(@"Printer");
});
            // HostName is required and not indexed. DefaultBadgePrinterId and
            // DefaultReportPrinterId are two independent optional references to Printer, each with
            // its own index.
            modelBuilder.Entity(@"SyveTor.Shared.Workplace", b => {
b.Property<int> (@"Id")
    .ValueGeneratedOnAdd()
    .HasColumnType(@"int")
    .HasAnnotation(@"SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);
b.Property<int?> (@"DefaultBadgePrinterId")
    .HasColumnType(@"int");
b.Property<int?> (@"DefaultReportPrinterId")
    .HasColumnType(@"int");
b.Property<string> (@"HostName")
    .IsRequired()
    .HasColumnType(@"nvarchar(max)");
b.Property<bool> (@"IsBlocked")
    .HasColumnType(@"bit");
b.Property<DateTime?> (@"LastLogin")
    .HasColumnType(@"datetime2");
b.Property<string> (@"LastUser")
    .HasColumnType(@"nvarchar(max)");
b.HasKey( new [] {@"Id"});
b.HasIndex( new [] {@"DefaultBadgePrinterId"});
b.HasIndex( new [] {@"DefaultReportPrinterId"});
b.ToTable(@"Workplaces");
});
            // The second pass declares relationships. Each call names the principal by its type
            // string, the dependent's navigation (null when the dependent has none) and the
            // foreign key. Cascade means deleting the principal row deletes these rows too. Here,
            // deleting a role removes its claims, and IsRequired keeps RoleId non-nullable.
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityRoleClaim<int>", b => {
b.HasOne(@"SyveTor.Models.ApplicationRole", null).WithMany().HasForeignKey(@"RoleId").OnDelete(DeleteBehavior.Cascade).IsRequired();
});
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityUserClaim<int>", b => {
// Deleting a user cascades to that user's claims, logins, role links and tokens through this and
// the following UserId relationships.
b.HasOne(@"SyveTor.Models.ApplicationUser", null).WithMany().HasForeignKey(@"UserId").OnDelete(DeleteBehavior.Cascade).IsRequired();
});
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityUserLogin<int>", b => {
b.HasOne(@"SyveTor.Models.ApplicationUser", null).WithMany().HasForeignKey(@"UserId").OnDelete(DeleteBehavior.Cascade).IsRequired();
});
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityUserRole<int>", b => {
b.HasOne(@"SyveTor.Models.ApplicationRole", null).WithMany().HasForeignKey(@"RoleId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Models.ApplicationUser", null).WithMany().HasForeignKey(@"UserId").OnDelete(DeleteBehavior.Cascade).IsRequired();
});
            modelBuilder.Entity(@"Microsoft.AspNetCore.Identity.IdentityUserToken<int>", b => {
b.HasOne(@"SyveTor.Models.ApplicationUser", null).WithMany().HasForeignKey(@"UserId").OnDelete(DeleteBehavior.Cascade).IsRequired();
});
            // The optional client link on activity entries uses NoAction. Deleting a Client that
            // entries still reference fails at the database instead of clearing or removing those
            // entries.
            modelBuilder.Entity(@"SyveTor.Shared.ActivityEntry", b => {
b.HasOne(@"SyveTor.Shared.Client", @"Client").WithMany().HasForeignKey(@"ClientId").OnDelete(DeleteBehavior.NoAction);
b.Navigation(@"Client");
});
            // Deleting an attendee type deletes its attendees. Deleting a person sets the
            // attendee's PersonId to NULL and keeps the row. The event link uses NoAction, so an
            // Events row that still has attendees cannot be deleted until those attendees are
            // removed or moved to another event. WithMany names Event.Attendees, declared in the
            // third pass.
            modelBuilder.Entity(@"SyveTor.Shared.Attendee", b => {
b.HasOne(@"SyveTor.Shared.AttendeeType", @"AttendeeType").WithMany().HasForeignKey(@"AttendeeTypeId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Shared.Event", @"Event").WithMany(@"Attendees").HasForeignKey(@"EventId").OnDelete(DeleteBehavior.NoAction).IsRequired();
b.HasOne(@"SyveTor.Shared.Person", @"Person").WithMany().HasForeignKey(@"PersonId").OnDelete(DeleteBehavior.SetNull);
b.Navigation(@"AttendeeType");
b.Navigation(@"Event");
b.Navigation(@"Person");
});
            // Deleting a print layout deletes every attendee type that uses it as its default
            // layout. Those deletes then continue along the cascading relationships that start
            // from attendee types.
            modelBuilder.Entity(@"SyveTor.Shared.AttendeeType", b => {
b.HasOne(@"SyveTor.Shared.PrintLayout", @"DefaultLayout").WithMany().HasForeignKey(@"DefaultLayoutId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"DefaultLayout");
});
            // Both sides cascade, so a join row disappears when either its access entry or its
            // attendee type is deleted. EventAccess below behaves differently on the access side.
            modelBuilder.Entity(@"SyveTor.Shared.AttendeeTypeAccess", b => {
b.HasOne(@"SyveTor.Shared.Access", @"Access").WithMany(@"TypeAccesses").HasForeignKey(@"AccessId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Shared.AttendeeType", @"AttendeeType").WithMany(@"AttendeeTypeAccesses").HasForeignKey(@"AttendeeTypeId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"Access");
b.Navigation(@"AttendeeType");
});
            // Deleting either the attendee type or the document removes the link. The collection
            // named in WithMany exists on both principals.
            modelBuilder.Entity(@"SyveTor.Shared.AttendeeTypeDocument", b => {
b.HasOne(@"SyveTor.Shared.AttendeeType", @"AttendeeType").WithMany(@"AttendeeTypeDocuments").HasForeignKey(@"AttendeeTypeId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Shared.Document", @"Document").WithMany(@"AttendeeTypeDocuments").HasForeignKey(@"DocumentId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"AttendeeType");
b.Navigation(@"Document");
});
            modelBuilder.Entity(@"SyveTor.Shared.Badge", b => {
// Badge-to-attendee is one-to-one, so HasForeignKey names Badge explicitly as the side holding
// AttendeeId. Deleting an attendee sets the badge's AttendeeId to NULL and keeps the badge.
b.HasOne(@"SyveTor.Shared.Attendee", @"Attendee").WithOne(@"Badge").HasForeignKey(@"SyveTor.Shared.Badge", @"AttendeeId").OnDelete(DeleteBehavior.SetNull);
// The person link is also one-to-one, with the key on Badge. Deleting a person deletes that
// person's badge.
b.HasOne(@"SyveTor.Shared.Person", @"Person").WithOne().HasForeignKey(@"SyveTor.Shared.Badge", @"PersonId").OnDelete(DeleteBehavior.Cascade);
// PrintLayout uses NoAction, so a layout that any badge still points at cannot be deleted.
b.HasOne(@"SyveTor.Shared.PrintLayout", @"PrintLayout").WithMany().HasForeignKey(@"PrintLayoutId").OnDelete(DeleteBehavior.NoAction).IsRequired();
b.Navigation(@"Attendee");
b.Navigation(@"Person");
b.Navigation(@"PrintLayout");
});
            // Both company links use NoAction. A client or country still referenced by a company
            // cannot be deleted until those companies are changed or removed.
            modelBuilder.Entity(@"SyveTor.Shared.Company", b => {
b.HasOne(@"SyveTor.Shared.Client", @"Client").WithMany().HasForeignKey(@"ClientId").OnDelete(DeleteBehavior.NoAction);
b.HasOne(@"SyveTor.Shared.Country", @"Country").WithMany().HasForeignKey(@"CountryId").OnDelete(DeleteBehavior.NoAction);
b.Navigation(@"Client");
b.Navigation(@"Country");
});
            // The optional attendee-type link on control tasks uses NoAction. An attendee type
            // that control tasks still reference cannot be deleted.
            modelBuilder.Entity(@"SyveTor.Shared.ControlTask", b => {
b.HasOne(@"SyveTor.Shared.AttendeeType", @"AttendeeType").WithMany().HasForeignKey(@"AttendeeTypeId").OnDelete(DeleteBehavior.NoAction);
b.Navigation(@"AttendeeType");
});
            // No delete behavior is given, so EF Core's default for optional relationships
            // applies. On delete, EF sets ClientId to null on tracked documents, while the
            // database foreign key itself takes no action.
            modelBuilder.Entity(@"SyveTor.Shared.Document", b => {
b.HasOne(@"SyveTor.Shared.Client", @"Client").WithMany().HasForeignKey(@"ClientId");
b.Navigation(@"Client");
});
            // Files cascade from both their document and their language. WithMany("Files") pairs
            // with the Document.Files collection declared in the third pass.
            modelBuilder.Entity(@"SyveTor.Shared.DocumentFile", b => {
b.HasOne(@"SyveTor.Shared.Document", @"Document").WithMany(@"Files").HasForeignKey(@"DocumentId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Shared.Language", @"Language").WithMany().HasForeignKey(@"LanguageId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"Document");
b.Navigation(@"Language");
});
            // Deleting an attendee type deletes the events that use it. ContactPerson uses
            // NoAction, so a person who is the contact for any event cannot be deleted.
            modelBuilder.Entity(@"SyveTor.Shared.Event", b => {
b.HasOne(@"SyveTor.Shared.AttendeeType", @"AttendeeType").WithMany().HasForeignKey(@"AttendeeTypeId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Shared.Person", @"ContactPerson").WithMany().HasForeignKey(@"ContactPersonId").OnDelete(DeleteBehavior.NoAction).IsRequired();
b.Navigation(@"AttendeeType");
b.Navigation(@"ContactPerson");
});
            modelBuilder.Entity(@"SyveTor.Shared.EventAccess", b => {
// Restrict on the access side blocks deleting an access entry while any event still uses it.
b.HasOne(@"SyveTor.Shared.Access", @"Access").WithMany(@"EventAccesses").HasForeignKey(@"AccessId").OnDelete(DeleteBehavior.Restrict).IsRequired();
// The event side cascades. For example, if Access 3 is linked to event 5, deleting event 5 removes
// the link, and Access 3 can then be deleted.
b.HasOne(@"SyveTor.Shared.Event", @"Event").WithMany(@"EventAccesses").HasForeignKey(@"EventId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"Access");
b.Navigation(@"Event");
});
            // Access plans have no collection on Event and are deleted together with their event.
            modelBuilder.Entity(@"SyveTor.Shared.EventAccessPlan", b => {
b.HasOne(@"SyveTor.Shared.Event", @"Event").WithMany().HasForeignKey(@"EventId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"Event");
});
            // These two relationships match the foreign keys Up created: both required, both
            // cascading. There is no invitation collection on Event or Person in the third pass.
            modelBuilder.Entity(@"SyveTor.Shared.Invitation", b => {
b.HasOne(@"SyveTor.Shared.Event", @"Event").WithMany().HasForeignKey(@"EventId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Shared.Person", @"Person").WithMany().HasForeignKey(@"PersonId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"Event");
b.Navigation(@"Person");
});
            // The AddressBook relationship has no navigation on Person (null), only the
            // AddressBook.Persons collection. Company, Country and Language use NoAction, so those
            // principals cannot be deleted while persons reference them.
            modelBuilder.Entity(@"SyveTor.Shared.Person", b => {
b.HasOne(@"SyveTor.Shared.AddressBook", null).WithMany(@"Persons").HasForeignKey(@"AddressBookId");
b.HasOne(@"SyveTor.Shared.Company", @"Company").WithMany().HasForeignKey(@"CompanyId").OnDelete(DeleteBehavior.NoAction);
b.HasOne(@"SyveTor.Shared.Country", @"Country").WithMany().HasForeignKey(@"CountryId").OnDelete(DeleteBehavior.NoAction);
b.HasOne(@"SyveTor.Shared.Language", @"Language").WithMany().HasForeignKey(@"LanguageId").OnDelete(DeleteBehavior.NoAction);
b.Navigation(@"Company");
b.Navigation(@"Country");
b.Navigation(@"Language");
});
            // Person documents cascade from both the document and the person. WithMany names
            // Person.Documents.
            modelBuilder.Entity(@"SyveTor.Shared.PersonDocument", b => {
b.HasOne(@"SyveTor.Shared.Document", @"Document").WithMany().HasForeignKey(@"DocumentId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Shared.Person", @"Person").WithMany(@"Documents").HasForeignKey(@"PersonId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"Document");
b.Navigation(@"Person");
});
            // Deleting a field definition deletes every person's value for that field. Deleting a
            // person deletes all of that person's free-field values, reached through
            // Person.FreeFields.
            modelBuilder.Entity(@"SyveTor.Shared.PersonFields", b => {
b.HasOne(@"SyveTor.Shared.FieldDefinition", @"Field").WithMany().HasForeignKey(@"FieldDefinitionId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.HasOne(@"SyveTor.Shared.Person", @"Person").WithMany(@"FreeFields").HasForeignKey(@"PersonId").OnDelete(DeleteBehavior.Cascade).IsRequired();
b.Navigation(@"Field");
b.Navigation(@"Person");
});
            // The two printer links use separate foreign keys and navigations, so one printer can
            // be both a workplace's badge printer and its report printer. No delete behavior is
            // given, so the default for optional relationships applies.
            modelBuilder.Entity(@"SyveTor.Shared.Workplace", b => {
b.HasOne(@"SyveTor.Shared.Printer", @"DefaultBadgePrinter").WithMany().HasForeignKey(@"DefaultBadgePrinterId");
b.HasOne(@"SyveTor.Shared.Printer", @"DefaultReportPrinter").WithMany().HasForeignKey(@"DefaultReportPrinterId");
b.Navigation(@"DefaultBadgePrinter");
b.Navigation(@"DefaultReportPrinter");
});
            // The third pass registers the collection and reference navigations on the principal
            // side. These are the same names the relationship calls above pass to WithMany or
            // WithOne, here Access.EventAccesses and Access.TypeAccesses.
            modelBuilder.Entity(@"SyveTor.Shared.Access", b => {
b.Navigation(@"EventAccesses");
b.Navigation(@"TypeAccesses");
});
            modelBuilder.Entity(@"SyveTor.Shared.AddressBook", b => {
b.Navigation(@"Persons");
});
            // Attendee.Badge is the reference side of the one-to-one relationship whose foreign
            // key, AttendeeId, lives on Badge.
            modelBuilder.Entity(@"SyveTor.Shared.Attendee", b => {
b.Navigation(@"Badge");
});
            modelBuilder.Entity(@"SyveTor.Shared.AttendeeType", b => {
b.Navigation(@"AttendeeTypeAccesses");
b.Navigation(@"AttendeeTypeDocuments");
});
            // Document.AttendeeTypeDocuments and Document.Files are the collections paired with
            // the cascading relationships from AttendeeTypeDocument and DocumentFile.
            modelBuilder.Entity(@"SyveTor.Shared.Document", b => {
b.Navigation(@"AttendeeTypeDocuments");
b.Navigation(@"Files");
});
            // Event exposes collections only for attendees and access rows. Access plans and
            // invitations are reached from their own side.
            modelBuilder.Entity(@"SyveTor.Shared.Event", b => {
b.Navigation(@"Attendees");
b.Navigation(@"EventAccesses");
});
            // Person.Documents and Person.FreeFields are the collections named in the
            // PersonDocument and PersonFields relationships.
            modelBuilder.Entity(@"SyveTor.Shared.Person", b => {
b.Navigation(@"Documents");
b.Navigation(@"FreeFields");
});
        }
    }
}
