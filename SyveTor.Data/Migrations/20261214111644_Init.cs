/*
 * Builds the initial database schema in Up and removes it in Down. Up first creates the tables
 * that have no foreign keys, then the dependent tables, in an order where every referenced table
 * already exists. It then seeds one client, a country list and one default location, and only
 * after that creates all indexes, so each unique index is checked against the seeded rows when it
 * is built. Column types, the identity annotation and the bracketed index filters are SQL Server
 * syntax. Down drops each table before any table it references, and the seeded rows go with their
 * tables.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SyveTor.Data.Migrations
{
    /// <inheritdoc />
    public partial class Init : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every table with an Id column in this migration uses the "SqlServer:Identity"
            // annotation with seed 1 and step 1, so the first generated row gets Id 1, the next 2,
            // and so on. Nothing in this migration checks ApplicationUserId against another table,
            // so any int is accepted. Persons.AddressBookId points here with the default delete
            // rule, which is no action. An AddressBook row that a person still references
            // therefore can't be deleted.
            migrationBuilder.CreateTable(
                name: "AddressBook",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ApplicationUserId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Later foreign keys such as Persons.AddressBookId can point at this table
                    // only because this primary key exists first.
                    table.PrimaryKey("PK_AddressBook", x => x.Id);
                });

            // Token gets a unique index further down, so two tokens with the same text are
            // refused. Name only gets a non-unique index, so several tokens may share a name.
            // CreateDate and UseDate are smalldatetime, which keeps minutes only and rounds
            // seconds: 10:15:20 is stored as 10:15, and 10:15:40 becomes 10:16. UseDate is
            // nullable, so a token that has never been used can hold NULL.
            migrationBuilder.CreateTable(
                name: "ApiTokens",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: false),
                    Token = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "smalldatetime", nullable: false),
                    UseDate = table.Column<DateTime>(type: "smalldatetime", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApiTokens", x => x.Id);
                });

            // This is the ASP.NET Core Identity role table with int keys. Name and NormalizedName
            // may be NULL. The unique RoleNameIndex created further down applies only to non-null
            // NormalizedName values, so two roles can't share a normalized name, but several roles
            // with no normalized name can exist.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // AspNetRoleClaims and AspNetUserRoles both point at this key with cascade
                    // deletes. Deleting a role therefore also removes its claim rows and every
                    // user-role link to it.
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // ObjectReference, ObjectType and Action are plain ints with no foreign key. A change
            // record stays after the object it names is deleted and keeps the number it had. User
            // and FieldName are required and limited to 32 characters. OldValue and NewValue are
            // limited to 128 characters, so SQL Server refuses an insert with a longer value.
            // Timestamp uses datetime2(0), which keeps whole seconds only.
            migrationBuilder.CreateTable(
                name: "ChangeLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Timestamp = table.Column<DateTime>(type: "datetime2(0)", nullable: false),
                    User = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    ObjectReference = table.Column<int>(type: "int", nullable: false),
                    ObjectType = table.Column<int>(type: "int", nullable: false),
                    Action = table.Column<int>(type: "int", nullable: false),
                    FieldName = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    OldValue = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    NewValue = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ChangeLog", x => x.Id);
                });

            // Locations reference Clients with a cascade delete. ActivityLog, Documents and
            // Companies reference Clients with the default no-action rule. A client can only be
            // deleted once none of those three tables still points at it, and its locations must
            // also be deletable.
            migrationBuilder.CreateTable(
                name: "Clients",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false)
                },
                constraints: table =>
                {
                    // The seeded client with Id 1 and the seeded location both rely on this key.
                    // The location row's ClientId of 1 must match a row here when it is inserted.
                    table.PrimaryKey("PK_Clients", x => x.Id);
                });

            // The unique index on (Key, ConfigScope) created further down lets the same Key appear
            // once per scope. For example, Key "Theme" can have one row with scope 0 and one with
            // scope 1, but a second row with scope 0 is refused. Value is nullable and limited to
            // 256 characters, so a key can exist with no value.
            migrationBuilder.CreateTable(
                name: "Config",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Value = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    ConfigScope = table.Column<int>(type: "int", nullable: false),
                    Key = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false)
                },
                constraints: table =>
                {
                    // Nothing else in this migration references Config, so its rows can be deleted
                    // without touching other tables.
                    table.PrimaryKey("PK_Config", x => x.Id);
                });

            // Name is nvarchar(450) with no maximum length given, the size EF Core uses for an
            // indexed string. At 2 bytes per character, 450 characters keep the key within SQL
            // Server's 900-byte limit. Name and IsoName each get a unique index, and IsoName is
            // capped at 3 characters. The seed rows supply their own Ids rather than letting the
            // identity column choose them.
            migrationBuilder.CreateTable(
                name: "Countries",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    IsoName = table.Column<string>(type: "nvarchar(3)", maxLength: 3, nullable: false),
                    IsBlocked = table.Column<bool>(type: "bit", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // Companies.CountryId and Persons.CountryId reference this key.
                    // Locations.CountryId holds a country id with no constraint, so a location's
                    // value is not checked against this table.
                    table.PrimaryKey("PK_Countries", x => x.Id);
                });

            // Identifier is nvarchar(450) so it can sit in the unique (Identifier, FieldTarget)
            // index: the same identifier may be used once for each FieldTarget value. Name is
            // nvarchar(max) and so can't be indexed. Values is limited to 2048 characters and may
            // be NULL.
            migrationBuilder.CreateTable(
                name: "FieldDefinition",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Identifier = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsFreeField = table.Column<bool>(type: "bit", nullable: false),
                    IsRequired = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Values = table.Column<string>(type: "nvarchar(2048)", maxLength: 2048, nullable: true),
                    FieldTarget = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // No other table in this migration references FieldDefinition, so deleting a
                    // definition does not cascade or get blocked by other rows.
                    table.PrimaryKey("PK_FieldDefinition", x => x.Id);
                });

            // SourceId and TargetId are required ints with no foreign keys. EntitySource and
            // EntityTarget are free strings of up to 50 characters, so the database does not check
            // that the referenced rows exist. Status and Type each get a non-unique index, which
            // serves queries that filter jobs by one of them.
            migrationBuilder.CreateTable(
                name: "Jobs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Status = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2(0)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2(0)", nullable: true),
                    EntitySource = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    EntityTarget = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    TargetId = table.Column<int>(type: "int", nullable: false),
                    Information = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: true)
                },
                constraints: table =>
                {
                    // No other table in this migration references Jobs.
                    table.PrimaryKey("PK_Jobs", x => x.Id);
                });

            // LocaleName is nvarchar(450) and unique, so each locale appears once. DocumentFiles
            // and DeviceLanguage cascade when a language is deleted. Persons.LanguageId uses
            // Restrict, so a language any person still points at can't be deleted. The cascades
            // only happen once no person blocks the delete.
            migrationBuilder.CreateTable(
                name: "Languages",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LocaleName = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // Three tables reference this key: DocumentFiles, DeviceLanguage and Persons.
                    table.PrimaryKey("PK_Languages", x => x.Id);
                });

            // Timestamp uses the older datetime type rather than datetime2. It starts at the year
            // 1753 and stores fractions of a second rounded to .000, .003 or .007. Message, Level
            // and Exception are nvarchar(max), and no index is created on this table. Filtering by
            // Level or Timestamp therefore scans the table.
            migrationBuilder.CreateTable(
                name: "Log",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Timestamp = table.Column<DateTime>(type: "datetime", nullable: false),
                    SourceContext = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Level = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Exception = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Nothing references Log, and no foreign keys leave it, so its rows can be
                    // deleted freely.
                    table.PrimaryKey("PK_Log", x => x.Id);
                });

            // Photo is required varbinary(max), so a row can't exist without image bytes.
            // Persons.PersonPhotoId points here with the default no-action rule. A photo still
            // used by a person can't be deleted, and deleting a person does not remove the photo
            // row.
            migrationBuilder.CreateTable(
                name: "PersonPhoto",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Photo = table.Column<byte[]>(type: "varbinary(max)", nullable: false)
                },
                constraints: table =>
                {
                    // The Persons table is the only table in this migration that references this
                    // key.
                    table.PrimaryKey("PK_PersonPhoto", x => x.Id);
                });

            // Locations.DefaultPrinterId and both printer columns of Workplaces reference this
            // table with the default no-action rule. A printer can't be deleted while any of them
            // points at it. Devices.BadgePrinterId and AspNetUsers.DefaultPrinterId hold printer
            // ids with no constraint, so they don't block a delete.
            migrationBuilder.CreateTable(
                name: "Printer",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PrinterName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    IsDeactivated = table.Column<bool>(type: "bit", nullable: false),
                    IsBlocked = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // This key is the target of three foreign keys: one from Locations and two
                    // from Workplaces.
                    table.PrimaryKey("PK_Printer", x => x.Id);
                });

            // Name and FileName are nvarchar(450) and each has a unique index, so two layouts
            // can't share either value. Type gets a non-unique index. AttendeeTypes reference this
            // table with a cascade delete, and Badges reference it with no action.
            migrationBuilder.CreateTable(
                name: "PrintLayouts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    FileName = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // Deleting a layout cascades to every attendee type whose DefaultLayoutId
                    // matches it. The delete is refused while any badge still uses the layout
                    // through PrintLayoutId.
                    table.PrimaryKey("PK_PrintLayouts", x => x.Id);
                });

            // This is the first dependent table. It follows AspNetRoles so that the foreign key on
            // RoleId can be created against an existing table.
            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    ClaimType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClaimValue = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Claim rows have their own identity key, so one role can hold the same
                    // ClaimType and ClaimValue more than once.
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    // With a cascade delete, removing a role also removes all of its claims in the
                    // same statement.
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PersonId and ObjectReferenceId have no foreign key. PersonName and CompanyName hold
            // copies of text, so a log row keeps its wording after the person or company is
            // deleted. DateTime is datetime2(0), which keeps whole seconds, and it gets its own
            // index for time-range queries. Message is capped at 400 characters and Executor at
            // 150.
            migrationBuilder.CreateTable(
                name: "ActivityLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DateTime = table.Column<DateTime>(type: "datetime2(0)", nullable: false),
                    PersonName = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    PersonId = table.Column<int>(type: "int", nullable: true),
                    ObjectReferenceId = table.Column<int>(type: "int", nullable: true),
                    ObjectType = table.Column<int>(type: "int", nullable: false),
                    CompanyName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Message = table.Column<string>(type: "nvarchar(400)", maxLength: 400, nullable: true),
                    Action = table.Column<int>(type: "int", nullable: false),
                    Executor = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: true),
                    ClientId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // ClientId is the only foreign key on this table, and it is nullable, so a row
                    // without a client is allowed.
                    table.PrimaryKey("PK_ActivityLog", x => x.Id);
                    // No delete rule is given, so the default no-action rule applies. Deleting a
                    // client is refused while any activity-log row still carries its ClientId.
                    table.ForeignKey(
                        name: "FK_ActivityLog_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id");
                });

            // Name is limited to 100 characters and is unique across all clients, not per client.
            // ValidityTime and WarningTime are plain ints, and nothing here fixes their unit.
            // ClientId is nullable, so a document can belong to no client.
            migrationBuilder.CreateTable(
                name: "Documents",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    ValidityTime = table.Column<int>(type: "int", nullable: false),
                    WarningTime = table.Column<int>(type: "int", nullable: false),
                    ClientId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // DocumentFiles, AttendeeTypeDocument and PersonDocument reference this key.
                    // The first two cascade on delete; PersonDocument does not.
                    table.PrimaryKey("PK_Documents", x => x.Id);
                    // With the default no-action rule, a client can't be deleted while documents
                    // still carry its id.
                    table.ForeignKey(
                        name: "FK_Documents_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id");
                });

            // Name has a unique index across the whole table, so two clients can't each have a
            // company with the same name. Locations, by contrast, are unique per client. IsDeleted
            // is only a column: deleting a row still has to pass the Restrict rule from Persons.
            // CreatedAt is smalldatetime, which keeps minutes. The ten FreeField columns are each
            // nullable and capped at 256 characters.
            migrationBuilder.CreateTable(
                name: "Companies",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    IsBlocked = table.Column<bool>(type: "bit", nullable: false),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                    LogoUrl = table.Column<string>(type: "nvarchar(265)", maxLength: 265, nullable: true),
                    ClientId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "smalldatetime", nullable: false),
                    FreeField1 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField2 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField3 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField4 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField5 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField6 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField7 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField8 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField9 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField10 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Address = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    ZipCode = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                    City = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    CountryId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // Persons.CompanyId references this key with Restrict.
                    table.PrimaryKey("PK_Companies", x => x.Id);
                    // A company's ClientId is optional. When it is set, the default no-action rule
                    // refuses to delete that client while the company exists.
                    table.ForeignKey(
                        name: "FK_Companies_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id");
                    // This foreign key uses the default no-action rule, so a country used by a
                    // company can't be deleted.
                    table.ForeignKey(
                        name: "FK_Companies_Countries_CountryId",
                        column: x => x.CountryId,
                        principalTable: "Countries",
                        principalColumn: "Id");
                });

            // ClientId is required, so every location belongs to a client. The unique (Name,
            // ClientId) index lets two clients each have a location with the same name, but one
            // client can't have two. CountryId has no foreign key here, unlike Companies and
            // Persons. DefaultPrinterId is checked against Printer.
            migrationBuilder.CreateTable(
                name: "Locations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ClientId = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    ShortName = table.Column<string>(type: "nvarchar(10)", maxLength: 10, nullable: true),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    DefaultPrinterId = table.Column<int>(type: "int", nullable: true),
                    Address = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    ZipCode = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                    City = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    CountryId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // Access, AspNetUsers, Devices, Events and ApplicationUserLocation all
                    // reference this key, each with its own delete rule.
                    table.PrimaryKey("PK_Locations", x => x.Id);
                    // Deleting a client cascades to its locations, and from there to their Access
                    // rows and user-location links. The whole delete is refused if one of those
                    // locations is still someone's CurrentLocationId, or is used by a device or an
                    // event. Those references do not cascade.
                    table.ForeignKey(
                        name: "FK_Locations_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A location's default printer is optional. While it is set, that printer
                    // can't be deleted.
                    table.ForeignKey(
                        name: "FK_Locations_Printer_DefaultPrinterId",
                        column: x => x.DefaultPrinterId,
                        principalTable: "Printer",
                        principalColumn: "Id");
                });

            // HostName is required but is nvarchar(max) with no unique index, so the same host
            // name can be stored in several rows. LastLogin uses datetime2(0), which keeps whole
            // seconds.
            migrationBuilder.CreateTable(
                name: "Workplaces",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    HostName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LastUser = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastLogin = table.Column<DateTime>(type: "datetime2(0)", nullable: true),
                    IsBlocked = table.Column<bool>(type: "bit", nullable: false),
                    DefaultBadgePrinterId = table.Column<int>(type: "int", nullable: true),
                    DefaultReportPrinterId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // Nothing in this migration references Workplaces, so it can be dropped before
                    // Printer.
                    table.PrimaryKey("PK_Workplaces", x => x.Id);
                    // This foreign key uses the default no-action rule. A printer set as a
                    // workplace's badge printer can't be deleted.
                    table.ForeignKey(
                        name: "FK_Workplaces_Printer_DefaultBadgePrinterId",
                        column: x => x.DefaultBadgePrinterId,
                        principalTable: "Printer",
                        principalColumn: "Id");
                    // The report-printer column has the same rule as the badge-printer column, and
                    // each column gets its own index further down.
                    table.ForeignKey(
                        name: "FK_Workplaces_Printer_DefaultReportPrinterId",
                        column: x => x.DefaultReportPrinterId,
                        principalTable: "Printer",
                        principalColumn: "Id");
                });

            // Name is capped at 32 characters and unique across the table. DefaultLayoutId is
            // required, so every attendee type needs an existing print layout. LocationId and
            // DefaultContactPersonId have no foreign key and are not checked. DefaultStartDate and
            // DefaultEndDate map a TimeSpan to SQL time, which only holds 00:00 up to just under
            // 24:00. A value of one day or more, or a negative one, can't be stored.
            migrationBuilder.CreateTable(
                name: "AttendeeTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    DefaultLayoutId = table.Column<int>(type: "int", nullable: false),
                    IsBlocked = table.Column<bool>(type: "bit", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    LocationId = table.Column<int>(type: "int", nullable: true),
                    DefaultStartDate = table.Column<TimeSpan>(type: "time", nullable: true),
                    DefaultEndDate = table.Column<TimeSpan>(type: "time", nullable: true),
                    DefaultContactPersonId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // This key has the most dependents in the schema: Events, Attendees,
                    // ControlTasks, AttendeeTypeDocument and AccessAttendeeType all reference it.
                    table.PrimaryKey("PK_AttendeeTypes", x => x.Id);
                    // Deleting a print layout removes the attendee types that use it. Those
                    // removals cascade further to their events and attendees, and on to the tables
                    // that cascade from Events. The whole statement fails if a ControlTasks row,
                    // or an attendee that survives the cascade, still refers to a removed type or
                    // event.
                    table.ForeignKey(
                        name: "FK_AttendeeTypes_PrintLayouts_DefaultLayoutId",
                        column: x => x.DefaultLayoutId,
                        principalTable: "PrintLayouts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // IsDeleted is only a flag column: a row marked this way still counts for the unique
            // (DocumentId, LanguageId) index, so a replacement file for the same document and
            // language can't be inserted beside it. FileName is required nvarchar(max).
            migrationBuilder.CreateTable(
                name: "DocumentFiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    FileName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DocumentId = table.Column<int>(type: "int", nullable: false),
                    LanguageId = table.Column<int>(type: "int", nullable: false),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // No other table references DocumentFiles.
                    table.PrimaryKey("PK_DocumentFiles", x => x.Id);
                    // Deleting a document also deletes every one of its language files.
                    table.ForeignKey(
                        name: "FK_DocumentFiles_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a language also deletes every document file in that language,
                    // provided no person blocks the delete through Persons.LanguageId.
                    table.ForeignKey(
                        name: "FK_DocumentFiles_Languages_LanguageId",
                        column: x => x.LanguageId,
                        principalTable: "Languages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LastName is the only required name column. FirstNameSoundex and LastNameSoundex are
            // required varchar(4) without unicode, the length of a standard Soundex code, so every
            // insert must supply both. DeletedAt and LastPresenceUpdate use full datetime2
            // precision, while LastBooking keeps whole seconds and CreatedAt and ImportDate keep
            // minutes. LastBookingLocationId has no foreign key.
            migrationBuilder.CreateTable(
                name: "Persons",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CompanyId = table.Column<int>(type: "int", nullable: true),
                    LanguageId = table.Column<int>(type: "int", nullable: true),
                    PersonPhotoId = table.Column<int>(type: "int", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(10)", maxLength: 10, nullable: true),
                    FirstName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    LastName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    EmailAddress = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    PhoneNumber = table.Column<string>(type: "nvarchar(25)", maxLength: 25, nullable: true),
                    ExternalPersonRef = table.Column<string>(type: "nvarchar(40)", maxLength: 40, nullable: true),
                    ImportDate = table.Column<DateTime>(type: "smalldatetime", nullable: true),
                    Source = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Department = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    IsBlocked = table.Column<bool>(type: "bit", nullable: false),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                    DeletedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "smalldatetime", nullable: false),
                    LastBooking = table.Column<DateTime>(type: "datetime2(0)", nullable: true),
                    LastPresenceUpdate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastBookingLocationId = table.Column<int>(type: "int", nullable: true),
                    FirstNameSoundex = table.Column<string>(type: "varchar(4)", unicode: false, maxLength: 4, nullable: false),
                    LastNameSoundex = table.Column<string>(type: "varchar(4)", unicode: false, maxLength: 4, nullable: false),
                    StrRefId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    SearchField = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CanHost = table.Column<bool>(type: "bit", nullable: false),
                    InvisibleInSelfRegister = table.Column<bool>(type: "bit", nullable: false),
                    IgnoreIcsInvites = table.Column<bool>(type: "bit", nullable: false),
                    FreeField1 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField2 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField3 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField4 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField5 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField6 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField7 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField8 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField9 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField10 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    AddressBookId = table.Column<int>(type: "int", nullable: true),
                    Address = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    ZipCode = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                    City = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    CountryId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // Persons is referenced by Events, PersonDocument, Attendees, Invitations and
                    // Badges. Those five tables have three different delete rules, so a person
                    // delete partly cascades and is partly blocked.
                    table.PrimaryKey("PK_Persons", x => x.Id);
                    // With the default no-action rule, an address book can't be deleted while a
                    // person points at it.
                    table.ForeignKey(
                        name: "FK_Persons_AddressBook_AddressBookId",
                        column: x => x.AddressBookId,
                        principalTable: "AddressBook",
                        principalColumn: "Id");
                    // Restrict refuses to delete a company while any person still has its
                    // CompanyId. The company's IsDeleted flag does not change this.
                    table.ForeignKey(
                        name: "FK_Persons_Companies_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "Companies",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A country referenced by a person can't be deleted.
                    table.ForeignKey(
                        name: "FK_Persons_Countries_CountryId",
                        column: x => x.CountryId,
                        principalTable: "Countries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A language set as a person's LanguageId can't be deleted, and its document
                    // files are not cascaded away until that changes.
                    table.ForeignKey(
                        name: "FK_Persons_Languages_LanguageId",
                        column: x => x.LanguageId,
                        principalTable: "Languages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A photo stays in PersonPhoto after its person is deleted, and it can't be
                    // deleted while still referenced.
                    table.ForeignKey(
                        name: "FK_Persons_PersonPhoto_PersonPhotoId",
                        column: x => x.PersonPhotoId,
                        principalTable: "PersonPhoto",
                        principalColumn: "Id");
                });

            // Name and RefNo are each required and unique across the whole table, so two locations
            // can't use the same access name or reference. Flag is optional and capped at 20
            // characters.
            migrationBuilder.CreateTable(
                name: "Access",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    RefNo = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    Flag = table.Column<string>(type: "nvarchar(20)", maxLength: 20, nullable: true),
                    LocationId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // AccessAttendeeType and AccessEvent both reference this key with cascade
                    // deletes.
                    table.PrimaryKey("PK_Access", x => x.Id);
                    // Because LocationId cascades, deleting a location removes its access rows.
                    // Those removals in turn remove their links to attendee types and events.
                    table.ForeignKey(
                        name: "FK_Access_Locations_LocationId",
                        column: x => x.LocationId,
                        principalTable: "Locations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This is the ASP.NET Core Identity user table with int keys, plus CurrentLocationId,
            // Name and DefaultPrinterId. DefaultPrinterId has no foreign key. UserName is unique
            // through UserNameIndex only when NormalizedUserName is set. NormalizedEmail has a
            // non-unique index, so two users may share an email.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CurrentLocationId = table.Column<int>(type: "int", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    DefaultPrinterId = table.Column<int>(type: "int", nullable: true),
                    UserName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    PasswordHash = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SecurityStamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PhoneNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "bit", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "bit", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The claim, login, role, token and user-location tables all reference this
                    // key, and all of them cascade on delete.
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                    // Restrict refuses to delete a location while it is still any user's
                    // CurrentLocationId. The user's assigned-location links cascade separately
                    // through ApplicationUserLocation.
                    table.ForeignKey(
                        name: "FK_AspNetUsers_Locations_CurrentLocationId",
                        column: x => x.CurrentLocationId,
                        principalTable: "Locations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // UseSelfRegistration is nullable with a database default of true. An insert that
            // leaves the column out gets true, while an insert that writes NULL keeps NULL.
            // AttendeeTypeId and BadgePrinterId have no foreign keys, and BadgePrinterId is
            // required, so some int must always be given. Token is capped at 32 characters and is
            // not unique.
            migrationBuilder.CreateTable(
                name: "Devices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                    Role = table.Column<int>(type: "int", nullable: false),
                    Token = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: true),
                    WelcomeTitle = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: true),
                    WelcomeSubtitles = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    UseSelfRegistration = table.Column<bool>(type: "bit", nullable: true, defaultValue: true),
                    LocationId = table.Column<int>(type: "int", nullable: false),
                    AttendeeTypeId = table.Column<int>(type: "int", nullable: true),
                    AfterInBookingText = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    AfterOutBookingText = table.Column<string>(type: "nvarchar(1000)", maxLength: 1000, nullable: true),
                    BadgePrinterId = table.Column<int>(type: "int", nullable: false),
                    EnableBadgePrinting = table.Column<bool>(type: "bit", nullable: false),
                    EnableTimeout = table.Column<bool>(type: "bit", nullable: false),
                    TimeoutInSeconds = table.Column<int>(type: "int", nullable: false),
                    DocumentTimeoutInSeconds = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // DeviceLanguage is the only table that references this key.
                    table.PrimaryKey("PK_Devices", x => x.Id);
                    // With the default no-action rule, a location can't be deleted while a device
                    // is placed there.
                    table.ForeignKey(
                        name: "FK_Devices_Locations_LocationId",
                        column: x => x.LocationId,
                        principalTable: "Locations",
                        principalColumn: "Id");
                });

            // This join table holds the many-to-many link between attendee types and documents.
            // Its key is the pair of ids, so each pair can be stored once.
            migrationBuilder.CreateTable(
                name: "AttendeeTypeDocument",
                columns: table => new
                {
                    AttendeeTypesId = table.Column<int>(type: "int", nullable: false),
                    DocumentsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key leads with AttendeeTypesId, so it already serves lookups
                    // by attendee type. Only DocumentsId gets its own index further down.
                    table.PrimaryKey("PK_AttendeeTypeDocument", x => new { x.AttendeeTypesId, x.DocumentsId });
                    // Deleting an attendee type removes its document links.
                    table.ForeignKey(
                        name: "FK_AttendeeTypeDocument_AttendeeTypes_AttendeeTypesId",
                        column: x => x.AttendeeTypesId,
                        principalTable: "AttendeeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a document removes its links to attendee types.
                    table.ForeignKey(
                        name: "FK_AttendeeTypeDocument_Documents_DocumentsId",
                        column: x => x.DocumentsId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // AttendeeTypeId is optional. Name is nvarchar(450) and unique across the table.
            // Frequency and Direction are plain ints.
            migrationBuilder.CreateTable(
                name: "ControlTasks",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AttendeeTypeId = table.Column<int>(type: "int", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Frequency = table.Column<int>(type: "int", nullable: false),
                    Direction = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // No other table references ControlTasks.
                    table.PrimaryKey("PK_ControlTasks", x => x.Id);
                    // The default no-action rule means an attendee type can't be deleted while a
                    // control task points at it. That also blocks the cascade that starts from
                    // deleting a print layout.
                    table.ForeignKey(
                        name: "FK_ControlTasks_AttendeeTypes_AttendeeTypeId",
                        column: x => x.AttendeeTypeId,
                        principalTable: "AttendeeTypes",
                        principalColumn: "Id");
                });

            // Description is required, capped at 50 characters, and indexed but not unique.
            // ContactPersonId, AttendeeTypeId and LocationId are all required. StartDate and
            // EndDate are smalldatetime, which keeps minutes, and each is indexed on its own.
            // IcsModDate keeps full datetime2 precision. ExtUid has no unique index, so two events
            // may carry the same value.
            migrationBuilder.CreateTable(
                name: "Events",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Description = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Comment = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    ContactPersonId = table.Column<int>(type: "int", nullable: false),
                    AttendeeTypeId = table.Column<int>(type: "int", nullable: false),
                    LocationId = table.Column<int>(type: "int", nullable: false),
                    StartDate = table.Column<DateTime>(type: "smalldatetime", nullable: false),
                    EndDate = table.Column<DateTime>(type: "smalldatetime", nullable: false),
                    ExtUid = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    IcsSequence = table.Column<int>(type: "int", nullable: false),
                    Source = table.Column<int>(type: "int", nullable: false),
                    IcsModDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    SendInvitationsToAttendees = table.Column<bool>(type: "bit", nullable: false),
                    SendInvitationToContactPerson = table.Column<bool>(type: "bit", nullable: false),
                    ShowOnWelcomeScreen = table.Column<bool>(type: "bit", nullable: false),
                    FreeField1 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField2 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField3 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField4 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField5 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField6 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField7 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField8 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField9 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FreeField10 = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true)
                },
                constraints: table =>
                {
                    // EventAccessPlan, Invitations and AccessEvent cascade when an event is
                    // deleted. Attendees do not.
                    table.PrimaryKey("PK_Events", x => x.Id);
                    // Deleting an attendee type deletes its events. Those events' access plans,
                    // invitations and access links go with them.
                    table.ForeignKey(
                        name: "FK_Events_AttendeeTypes_AttendeeTypeId",
                        column: x => x.AttendeeTypeId,
                        principalTable: "AttendeeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // With the default no-action rule, a location can't be deleted while an event
                    // takes place there.
                    table.ForeignKey(
                        name: "FK_Events_Locations_LocationId",
                        column: x => x.LocationId,
                        principalTable: "Locations",
                        principalColumn: "Id");
                    // A person who is any event's contact person can't be deleted, because this
                    // foreign key does not cascade or set null.
                    table.ForeignKey(
                        name: "FK_Events_Persons_ContactPersonId",
                        column: x => x.ContactPersonId,
                        principalTable: "Persons",
                        principalColumn: "Id");
                });

            // ValidUntil is a date with no time part. Timestamp keeps whole seconds. FileName is
            // optional here, unlike DocumentFiles.FileName. State is a plain int.
            migrationBuilder.CreateTable(
                name: "PersonDocument",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DocumentId = table.Column<int>(type: "int", nullable: false),
                    FileName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PersonId = table.Column<int>(type: "int", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "datetime2(0)", nullable: false),
                    ValidUntil = table.Column<DateTime>(type: "date", nullable: false),
                    State = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // No other table references PersonDocument.
                    table.PrimaryKey("PK_PersonDocument", x => x.Id);
                    // A document can't be deleted while any person-document row still refers to
                    // it.
                    table.ForeignKey(
                        name: "FK_PersonDocument_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id");
                    // A person with any person-document row can't be deleted. Those rows must be
                    // removed first.
                    table.ForeignKey(
                        name: "FK_PersonDocument_Persons_PersonId",
                        column: x => x.PersonId,
                        principalTable: "Persons",
                        principalColumn: "Id");
                });

            // This join table links access rows to attendee types. Its key is the pair of ids, so
            // each pair is stored once.
            migrationBuilder.CreateTable(
                name: "AccessAttendeeType",
                columns: table => new
                {
                    AccessesId = table.Column<int>(type: "int", nullable: false),
                    AttendeeTypesId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with AccessesId, so only AttendeeTypesId gets a separate
                    // index.
                    table.PrimaryKey("PK_AccessAttendeeType", x => new { x.AccessesId, x.AttendeeTypesId });
                    // Deleting an access row removes its links to attendee types.
                    table.ForeignKey(
                        name: "FK_AccessAttendeeType_Access_AccessesId",
                        column: x => x.AccessesId,
                        principalTable: "Access",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an attendee type removes its links to access rows.
                    table.ForeignKey(
                        name: "FK_AccessAttendeeType_AttendeeTypes_AttendeeTypesId",
                        column: x => x.AttendeeTypesId,
                        principalTable: "AttendeeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This join table links users to the locations assigned to them. It is separate from
            // the single AspNetUsers.CurrentLocationId.
            migrationBuilder.CreateTable(
                name: "ApplicationUserLocation",
                columns: table => new
                {
                    AssignedLocationsId = table.Column<int>(type: "int", nullable: false),
                    AssignedUsersId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with AssignedLocationsId, so only AssignedUsersId is indexed
                    // separately.
                    table.PrimaryKey("PK_ApplicationUserLocation", x => new { x.AssignedLocationsId, x.AssignedUsersId });
                    // Deleting a user removes all of their location assignments.
                    table.ForeignKey(
                        name: "FK_ApplicationUserLocation_AspNetUsers_AssignedUsersId",
                        column: x => x.AssignedUsersId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a location removes its user assignments. CurrentLocationId can
                    // still block the location delete.
                    table.ForeignKey(
                        name: "FK_ApplicationUserLocation_Locations_AssignedLocationsId",
                        column: x => x.AssignedLocationsId,
                        principalTable: "Locations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A user's claims have their own identity key, so the same claim can appear on a user
            // more than once.
            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    ClaimType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClaimValue = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // Deleting a user removes their claims.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LoginProvider and ProviderKey are nvarchar(450) because together they form the
            // primary key.
            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ProviderKey = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UserId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Because of this key, a given provider and provider key can belong to only
                    // one user.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    // Deleting a user removes their external logins.
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This join table links users and roles. Its key is (UserId, RoleId), so a user can
            // hold each role once.
            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<int>(type: "int", nullable: false),
                    RoleId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with UserId, so only RoleId gets a separate index.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    // Deleting a role removes it from every user.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes all of their role links.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // All three key columns are required, and Value is the only optional column.
            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<int>(type: "int", nullable: false),
                    LoginProvider = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Because of this key, a user can store one token per provider and name. A
                    // second Name under the same provider adds a row rather than replacing one.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    // Deleting a user removes their stored tokens.
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This join table links devices to languages. Its key is the pair of ids, so each pair
            // is stored once.
            migrationBuilder.CreateTable(
                name: "DeviceLanguage",
                columns: table => new
                {
                    DevicesId = table.Column<int>(type: "int", nullable: false),
                    LanguagesId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with DevicesId, so only LanguagesId gets a separate index.
                    table.PrimaryKey("PK_DeviceLanguage", x => new { x.DevicesId, x.LanguagesId });
                    // Deleting a device removes its language links.
                    table.ForeignKey(
                        name: "FK_DeviceLanguage_Devices_DevicesId",
                        column: x => x.DevicesId,
                        principalTable: "Devices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a language removes its device links, as long as no person blocks
                    // the language delete.
                    table.ForeignKey(
                        name: "FK_DeviceLanguage_Languages_LanguagesId",
                        column: x => x.LanguagesId,
                        principalTable: "Languages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This join table links access rows to events. Its key is the pair of ids, so each
            // pair is stored once.
            migrationBuilder.CreateTable(
                name: "AccessEvent",
                columns: table => new
                {
                    AccessesId = table.Column<int>(type: "int", nullable: false),
                    EventsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with AccessesId, so only EventsId gets a separate index.
                    table.PrimaryKey("PK_AccessEvent", x => new { x.AccessesId, x.EventsId });
                    // Deleting an access row, directly or through a location, removes its event
                    // links.
                    table.ForeignKey(
                        name: "FK_AccessEvent_Access_AccessesId",
                        column: x => x.AccessesId,
                        principalTable: "Access",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an event removes its access links.
                    table.ForeignKey(
                        name: "FK_AccessEvent_Events_EventsId",
                        column: x => x.EventsId,
                        principalTable: "Events",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PersonId is optional, and the row keeps its own FirstName, LastName and CompanyName
            // columns. AttendeeTypeId and EventId are both required. RecentUpdate keeps full
            // datetime2 precision, LastBooking keeps whole seconds, and InvitationDate keeps
            // minutes.
            migrationBuilder.CreateTable(
                name: "Attendees",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    PersonId = table.Column<int>(type: "int", nullable: true),
                    EventId = table.Column<int>(type: "int", nullable: false),
                    LastBooking = table.Column<DateTime>(type: "datetime2(0)", nullable: true),
                    RecentUpdate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IsDemo = table.Column<bool>(type: "bit", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    FirstName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    LastName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    CompanyName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    IsPrinted = table.Column<bool>(type: "bit", nullable: false),
                    AttendeeTypeId = table.Column<int>(type: "int", nullable: false),
                    InvitationDate = table.Column<DateTime>(type: "smalldatetime", nullable: true)
                },
                constraints: table =>
                {
                    // Badges.AttendeeId points here with set-null, so deleting an attendee clears
                    // that badge column and does not remove the badge.
                    table.PrimaryKey("PK_Attendees", x => x.Id);
                    // Deleting an attendee type deletes its attendees directly, in addition to the
                    // events removed by that type's cascade.
                    table.ForeignKey(
                        name: "FK_Attendees_AttendeeTypes_AttendeeTypeId",
                        column: x => x.AttendeeTypeId,
                        principalTable: "AttendeeTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // With the default no-action rule, an event can't be deleted while attendee
                    // rows still point at it.
                    table.ForeignKey(
                        name: "FK_Attendees_Events_EventId",
                        column: x => x.EventId,
                        principalTable: "Events",
                        principalColumn: "Id");
                    // Set-null keeps attendance history. For example, deleting person 7 sets
                    // PersonId to NULL on each attendee row that had 7, and the row stays. Because
                    // the unique (EventId, PersonId) index skips NULL PersonId, one event can then
                    // hold several such rows.
                    table.ForeignKey(
                        name: "FK_Attendees_Persons_PersonId",
                        column: x => x.PersonId,
                        principalTable: "Persons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Days is a plain int. StartTime and EndTime map TimeSpan to SQL time, so each must be
            // at least 00:00 and less than 24:00. An event can have several plan rows.
            migrationBuilder.CreateTable(
                name: "EventAccessPlan",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EventId = table.Column<int>(type: "int", nullable: false),
                    Days = table.Column<int>(type: "int", nullable: false),
                    StartTime = table.Column<TimeSpan>(type: "time", nullable: false),
                    EndTime = table.Column<TimeSpan>(type: "time", nullable: false)
                },
                constraints: table =>
                {
                    // No other table references EventAccessPlan.
                    table.PrimaryKey("PK_EventAccessPlan", x => x.Id);
                    // Deleting an event deletes its access plan rows.
                    table.ForeignKey(
                        name: "FK_EventAccessPlan_Events_EventId",
                        column: x => x.EventId,
                        principalTable: "Events",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // InvitationCode is required and capped at 40 characters. It has no unique index, so
            // the database does not stop two rows from sharing a code, and a lookup by code is not
            // indexed. UseDate and SendDate are smalldatetime and optional.
            migrationBuilder.CreateTable(
                name: "Invitations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InvitationCode = table.Column<string>(type: "nvarchar(40)", maxLength: 40, nullable: false),
                    PersonId = table.Column<int>(type: "int", nullable: false),
                    EventId = table.Column<int>(type: "int", nullable: false),
                    IsUsed = table.Column<bool>(type: "bit", nullable: false),
                    IsUpdate = table.Column<bool>(type: "bit", nullable: false),
                    UseDate = table.Column<DateTime>(type: "smalldatetime", nullable: true),
                    SendDate = table.Column<DateTime>(type: "smalldatetime", nullable: true)
                },
                constraints: table =>
                {
                    // No other table references Invitations.
                    table.PrimaryKey("PK_Invitations", x => x.Id);
                    // Deleting an event deletes its invitations.
                    table.ForeignKey(
                        name: "FK_Invitations_Events_EventId",
                        column: x => x.EventId,
                        principalTable: "Events",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a person deletes their invitations, if nothing else blocks the
                    // person delete.
                    table.ForeignKey(
                        name: "FK_Invitations_Persons_PersonId",
                        column: x => x.PersonId,
                        principalTable: "Persons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // BadgeNumber is required but not unique. Filtered unique indexes further down allow
            // at most one badge per attendee and one per person, while badges with neither are not
            // limited. PrintLayoutId is required. CreatedAt is smalldatetime, which keeps minutes.
            migrationBuilder.CreateTable(
                name: "Badges",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ExternalBadgeRef = table.Column<string>(type: "nvarchar(40)", maxLength: 40, nullable: true),
                    ExternalPersonRef = table.Column<string>(type: "nvarchar(40)", maxLength: 40, nullable: true),
                    BadgeNumber = table.Column<string>(type: "nvarchar(40)", maxLength: 40, nullable: false),
                    IsReusable = table.Column<bool>(type: "bit", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsBlocked = table.Column<bool>(type: "bit", nullable: false),
                    AttendeeId = table.Column<int>(type: "int", nullable: true),
                    PersonId = table.Column<int>(type: "int", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "smalldatetime", nullable: false),
                    PrintLayoutId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // This is the last table created. Badges depends on Attendees, Persons and
                    // PrintLayouts, which must all exist first.
                    table.PrimaryKey("PK_Badges", x => x.Id);
                    // Deleting an attendee clears AttendeeId and keeps the badge, which may still
                    // belong to a person.
                    table.ForeignKey(
                        name: "FK_Badges_Attendees_AttendeeId",
                        column: x => x.AttendeeId,
                        principalTable: "Attendees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Unlike attendees, a person's badge is deleted together with the person.
                    table.ForeignKey(
                        name: "FK_Badges_Persons_PersonId",
                        column: x => x.PersonId,
                        principalTable: "Persons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // With the default no-action rule, a layout can't be deleted while a badge
                    // uses it.
                    table.ForeignKey(
                        name: "FK_Badges_PrintLayouts_PrintLayoutId",
                        column: x => x.PrintLayoutId,
                        principalTable: "PrintLayouts",
                        principalColumn: "Id");
                });

            // This seeds the client with Id 1 before the location row that references it. On SQL
            // Server the explicit Id is written into the identity column and the identity counter
            // moves up to match, so the next generated client Id is 2.
            migrationBuilder.InsertData(
                table: "Clients",
                columns: new[] { "Id", "Name" },
                values: new object[] { 1, "Default" });

            // Ids are supplied explicitly and are not consecutive. On SQL Server the next
            // generated country Id follows the highest seeded one, so a new country gets 895.
            // Every row is inserted with IsBlocked and IsDefault false, so no country starts as
            // the default. Each IsoName fits the 3-character limit. Both IsoName and Name must
            // stay unique, or the unique indexes created afterwards fail.
            migrationBuilder.InsertData(
                table: "Countries",
                columns: new[] { "Id", "IsBlocked", "IsDefault", "IsoName", "Name" },
                values: new object[,]
                {
                    { 4, false, false, "AFG", "Afghanistan" },
                    { 8, false, false, "ALB", "Albanien" },
                    { 12, false, false, "DZA", "Algerien" },
                    { 16, false, false, "ASM", "Amerikanisch-Samoa" },
                    { 20, false, false, "AND", "Andorra" },
                    { 24, false, false, "AGO", "Angola" },
                    { 28, false, false, "ATG", "Antigua und Barbuda" },
                    { 31, false, false, "AZE", "Aserbaidschan" },
                    { 32, false, false, "ARG", "Argentinien" },
                    { 36, false, false, "AUS", "Australien" },
                    { 40, false, false, "AUT", "Österreich" },
                    { 44, false, false, "BHS", "Bahamas" },
                    { 48, false, false, "BHR", "Bahrain" },
                    { 50, false, false, "BGD", "Bangladesch" },
                    { 51, false, false, "ARM", "Armenien" },
                    { 52, false, false, "BRB", "Barbados" },
                    { 56, false, false, "BEL", "Belgien" },
                    { 60, false, false, "BMU", "Bermuda" },
                    { 64, false, false, "BTN", "Bhutan" },
                    { 68, false, false, "BOL", "Bolivien" },
                    { 70, false, false, "BIH", "Bosnien und Herzegowina" },
                    { 72, false, false, "BWA", "Botsuana" },
                    { 76, false, false, "BRA", "Brasilien" },
                    { 84, false, false, "BLZ", "Belize" },
                    { 90, false, false, "SLB", "Salomonen" },
                    { 92, false, false, "VGB", "Britische Jungferninseln" },
                    { 96, false, false, "BRN", "Brunei Darussalam" },
                    { 100, false, false, "BGR", "Bulgarien" },
                    { 104, false, false, "MMR", "Myanmar" },
                    { 108, false, false, "BDI", "Burundi" },
                    { 112, false, false, "BLR", "Belarus" },
                    { 116, false, false, "KHM", "Kambodscha" },
                    { 120, false, false, "CMR", "Kamerun" },
                    { 124, false, false, "CAN", "Kanada" },
                    { 132, false, false, "CPV", "Cabo Verde" },
                    { 136, false, false, "CYM", "Kaimaninseln" },
                    { 140, false, false, "CAF", "Zentralafrikanische Republik" },
                    { 144, false, false, "LKA", "Sri Lanka" },
                    { 148, false, false, "TCD", "Tschad" },
                    { 152, false, false, "CHL", "Chile" },
                    { 156, false, false, "CHN", "China" },
                    { 158, false, false, "TWN", "Taiwan" },
                    { 162, false, false, "CXR", "Weihnachtsinsel" },
                    { 166, false, false, "CCK", "Kokosinseln (Keelinginseln)" },
                    { 170, false, false, "COL", "Kolumbien" },
                    { 174, false, false, "COM", "Komoren" },
                    { 175, false, false, "MYT", "Mayotte" },
                    { 178, false, false, "COG", "Kongo" },
                    { 180, false, false, "COD", "Kongo, Demokratische Republik" },
                    { 184, false, false, "COK", "Cookinseln" },
                    { 188, false, false, "CRI", "Costa Rica" },
                    { 191, false, false, "HRV", "Kroatien" },
                    { 192, false, false, "CUB", "Kuba" },
                    { 196, false, false, "CYP", "Zypern" },
                    { 203, false, false, "CZE", "Tschechische Republik" },
                    { 204, false, false, "BEN", "Benin" },
                    { 208, false, false, "DNK", "Dänemark" },
                    { 212, false, false, "DMA", "Dominica" },
                    { 214, false, false, "DOM", "Dominikanische Republik" },
                    { 218, false, false, "ECU", "Ecuador" },
                    { 222, false, false, "SLV", "El Salvador" },
                    { 226, false, false, "GNQ", "Äquatorialguinea" },
                    { 231, false, false, "ETH", "Äthiopien" },
                    { 232, false, false, "ERI", "Eritrea" },
                    { 233, false, false, "EST", "Estland" },
                    { 234, false, false, "FRO", "Färöer" },
                    { 238, false, false, "FLK", "Falklandinseln" },
                    { 239, false, false, "SGS", "Südgeorgien und die Südlichen Sandwichinseln" },
                    { 242, false, false, "FJI", "Fidschi" },
                    { 246, false, false, "FIN", "Finnland" },
                    { 250, false, false, "FRA", "Frankreich" },
                    { 254, false, false, "GUF", "Französisch-Guayana" },
                    { 258, false, false, "PYF", "Französisch-Polynesien" },
                    { 262, false, false, "DJI", "Dschibuti" },
                    { 266, false, false, "GAB", "Gabun" },
                    { 268, false, false, "GEO", "Georgien" },
                    { 270, false, false, "GMB", "Gambia" },
                    { 275, false, false, "PSE", "Gazastreifen" },
                    { 276, false, false, "DEU", "Deutschland" },
                    { 288, false, false, "GHA", "Ghana" },
                    { 292, false, false, "GIB", "Gibraltar" },
                    { 296, false, false, "KIR", "Kiribati" },
                    { 300, false, false, "GRC", "Griechenland" },
                    { 304, false, false, "GRL", "Grönland" },
                    { 308, false, false, "GRD", "Grenada" },
                    { 312, false, false, "GLP", "Guadeloupe" },
                    { 316, false, false, "GUM", "Guam" },
                    { 320, false, false, "GTM", "Guatemala" },
                    { 324, false, false, "GIN", "Guinea" },
                    { 328, false, false, "GUY", "Guyana" },
                    { 332, false, false, "HTI", "Haiti" },
                    { 336, false, false, "VAT", "Vatikanstadt" },
                    { 340, false, false, "HND", "Honduras" },
                    { 344, false, false, "HKG", "Hongkong" },
                    { 348, false, false, "HUN", "Ungarn" },
                    { 352, false, false, "ISL", "Island" },
                    { 356, false, false, "IND", "Indien" },
                    { 360, false, false, "IDN", "Indonesien" },
                    { 364, false, false, "IRN", "Iran" },
                    { 368, false, false, "IRQ", "Irak" },
                    { 372, false, false, "IRL", "Irland" },
                    { 376, false, false, "ISR", "Israel" },
                    { 380, false, false, "ITA", "Italien" },
                    { 384, false, false, "CIV", "Côte d'Ivoire" },
                    { 388, false, false, "JAM", "Jamaika" },
                    { 392, false, false, "JPN", "Japan" },
                    { 398, false, false, "KAZ", "Kasachstan" },
                    { 400, false, false, "JOR", "Jordanien" },
                    { 404, false, false, "KEN", "Kenia" },
                    { 408, false, false, "PRK", "Korea, Demokratische Volksrepublik" },
                    { 410, false, false, "KOR", "Korea, Republik" },
                    { 414, false, false, "KWT", "Kuwait" },
                    { 417, false, false, "KGZ", "Kirgisistan" },
                    { 418, false, false, "LAO", "Laos" },
                    { 422, false, false, "LBN", "Libanon" },
                    { 426, false, false, "LSO", "Lesotho" },
                    { 428, false, false, "LVA", "Lettland" },
                    { 430, false, false, "LBR", "Liberia" },
                    { 434, false, false, "LBY", "Libyen" },
                    { 438, false, false, "LIE", "Liechtenstein" },
                    { 440, false, false, "LTU", "Litauen" },
                    { 442, false, false, "LUX", "Luxemburg" },
                    { 446, false, false, "MAC", "Macau" },
                    { 450, false, false, "MDG", "Madagaskar" },
                    { 454, false, false, "MWI", "Malawi" },
                    { 458, false, false, "MYS", "Malaysia" },
                    { 462, false, false, "MDV", "Malediven" },
                    { 466, false, false, "MLI", "Mali" },
                    { 470, false, false, "MLT", "Malta" },
                    { 474, false, false, "MTQ", "Martinique" },
                    { 478, false, false, "MRT", "Mauretanien" },
                    { 480, false, false, "MUS", "Mauritius" },
                    { 484, false, false, "MEX", "Mexiko" },
                    { 492, false, false, "MCO", "Monaco" },
                    { 496, false, false, "MNG", "Mongolei" },
                    { 498, false, false, "MDA", "Moldau" },
                    { 499, false, false, "MNE", "Montenegro" },
                    { 500, false, false, "MSR", "Montserrat" },
                    { 504, false, false, "MAR", "Marokko" },
                    { 508, false, false, "MOZ", "Mosambik" },
                    { 512, false, false, "OMN", "Oman" },
                    { 516, false, false, "NAM", "Namibia" },
                    { 520, false, false, "NRU", "Nauru" },
                    { 524, false, false, "NPL", "Nepal" },
                    { 528, false, false, "NLD", "Niederlande" },
                    { 533, false, false, "ABW", "Aruba" },
                    { 540, false, false, "NCL", "Neukaledonien" },
                    { 548, false, false, "VUT", "Vanuatu" },
                    { 554, false, false, "NZL", "Neuseeland" },
                    { 558, false, false, "NIC", "Nicaragua" },
                    { 562, false, false, "NER", "Niger" },
                    { 566, false, false, "NGA", "Nigeria" },
                    { 570, false, false, "NIU", "Niue" },
                    { 574, false, false, "NFK", "Norfolkinsel" },
                    { 578, false, false, "NOR", "Norwegen" },
                    { 580, false, false, "MNP", "Nördliche Marianen" },
                    { 583, false, false, "FSM", "Mikronesien" },
                    { 584, false, false, "MHL", "Marshallinseln" },
                    { 585, false, false, "PLW", "Palau" },
                    { 586, false, false, "PAK", "Pakistan" },
                    { 591, false, false, "PAN", "Panama" },
                    { 598, false, false, "PNG", "Papua-Neuguinea" },
                    { 600, false, false, "PRY", "Paraguay" },
                    { 604, false, false, "PER", "Peru" },
                    { 608, false, false, "PHL", "Philippinen" },
                    { 612, false, false, "PCN", "Pitcairninseln" },
                    { 616, false, false, "POL", "Polen" },
                    { 620, false, false, "PRT", "Portugal" },
                    { 624, false, false, "GNB", "Guinea-Bissau" },
                    { 626, false, false, "TLS", "Timor-Leste" },
                    { 630, false, false, "PRI", "Puerto Rico" },
                    { 634, false, false, "QAT", "Katar" },
                    { 638, false, false, "REU", "Réunion" },
                    { 642, false, false, "ROU", "Rumänien" },
                    { 643, false, false, "RUS", "Russische Föderation" },
                    { 646, false, false, "RWA", "Ruanda" },
                    { 652, false, false, "BLM", "St. Barthélemy" },
                    { 659, false, false, "KNA", "St. Kitts und Nevis" },
                    { 660, false, false, "AIA", "Anguilla" },
                    { 662, false, false, "LCA", "St. Lucia" },
                    { 663, false, false, "MAF", "Saint-Martin" },
                    { 666, false, false, "SPM", "St. Pierre und Miquelon" },
                    { 670, false, false, "VCT", "St. Vincent und die Grenadinen" },
                    { 674, false, false, "SMR", "San Marino" },
                    { 678, false, false, "STP", "São Tomé und Príncipe" },
                    { 682, false, false, "SAU", "Saudi-Arabien" },
                    { 686, false, false, "SEN", "Senegal" },
                    { 688, false, false, "SRB", "Serbien" },
                    { 690, false, false, "SYC", "Seychellen" },
                    { 694, false, false, "SLE", "Sierra Leone" },
                    { 702, false, false, "SGP", "Singapur" },
                    { 703, false, false, "SVK", "Slowakei" },
                    { 704, false, false, "VNM", "Vietnam" },
                    { 705, false, false, "SVN", "Slowenien" },
                    { 706, false, false, "SOM", "Somalia" },
                    { 710, false, false, "ZAF", "Südafrika" },
                    { 716, false, false, "ZWE", "Simbabwe" },
                    { 724, false, false, "ESP", "Spanien" },
                    { 728, false, false, "SSD", "Südsudan" },
                    { 729, false, false, "SDN", "Sudan" },
                    { 732, false, false, "ESH", "Westsahara" },
                    { 740, false, false, "SUR", "Suriname" },
                    { 744, false, false, "SJM", "Spitzbergen" },
                    { 748, false, false, "SWZ", "Eswatini" },
                    { 752, false, false, "SWE", "Schweden" },
                    { 756, false, false, "CHE", "Schweiz" },
                    { 760, false, false, "SYR", "Syrien" },
                    { 762, false, false, "TJK", "Tadschikistan" },
                    { 764, false, false, "THA", "Thailand" },
                    { 768, false, false, "TGO", "Togo" },
                    { 772, false, false, "TKL", "Tokelau" },
                    { 776, false, false, "TON", "Tonga" },
                    { 780, false, false, "TTO", "Trinidad und Tobago" },
                    { 784, false, false, "ARE", "Vereinigte Arabische Emirate" },
                    { 788, false, false, "TUN", "Tunesien" },
                    { 792, false, false, "TUR", "Türkei" },
                    { 795, false, false, "TKM", "Turkmenistan" },
                    { 796, false, false, "TCA", "Turks- und Caicosinseln" },
                    { 798, false, false, "TUV", "Tuvalu" },
                    { 800, false, false, "UGA", "Uganda" },
                    { 804, false, false, "UKR", "Ukraine" },
                    { 807, false, false, "MKD", "Nordmazedonien" },
                    { 818, false, false, "EGY", "Ägypten" },
                    { 826, false, false, "GBR", "Großbritannien" },
                    { 831, false, false, "GGY", "Guernsey" },
                    { 832, false, false, "JEY", "Jersey" },
                    { 833, false, false, "IMN", "Insel Man" },
                    { 834, false, false, "TZA", "Tansania" },
                    { 840, false, false, "USA", "Vereinigte Staaten" },
                    { 850, false, false, "VIR", "Amerikanische Jungferninseln" },
                    { 854, false, false, "BFA", "Burkina Faso" },
                    { 858, false, false, "URY", "Uruguay" },
                    { 860, false, false, "UZB", "Usbekistan" },
                    { 862, false, false, "VEN", "Venezuela" },
                    { 876, false, false, "WLF", "Wallis und Futuna" },
                    { 882, false, false, "WSM", "Samoa" },
                    { 887, false, false, "YEM", "Jemen" },
                    { 894, false, false, "ZMB", "Sambia" }
                });

            // This seeds one location for the seeded client. ClientId 1 satisfies the required
            // cascade foreign key, and IsDefault is true. DefaultPrinterId is NULL, so no printer
            // is needed. Its Name must be unique together with ClientId 1 when
            // IX_Locations_Name_ClientId is built.
            migrationBuilder.InsertData(
                table: "Locations",
                columns: new[] { "Id", "Address", "City", "ClientId", "CountryId", "DefaultPrinterId", "IsDefault", "Name", "ShortName", "ZipCode" },
                values: new object[] { 1, null, null, 1, null, null, true, "Standard-Standort", "STD", null });

            // Indexes are created after the seed inserts. Each unique index is therefore validated
            // against the rows already present, and a conflicting seed row would make the
            // migration fail at this point.
            migrationBuilder.CreateIndex(
                name: "IX_Access_LocationId",
                table: "Access",
                column: "LocationId");

            // Access names are unique across all locations, not per location.
            migrationBuilder.CreateIndex(
                name: "IX_Access_Name",
                table: "Access",
                column: "Name",
                unique: true);

            // RefNo is unique across the whole table as well, separate from Name.
            migrationBuilder.CreateIndex(
                name: "IX_Access_RefNo",
                table: "Access",
                column: "RefNo",
                unique: true);

            // This single-column index covers lookups from the attendee-type side. The composite
            // key already covers the access side.
            migrationBuilder.CreateIndex(
                name: "IX_AccessAttendeeType_AttendeeTypesId",
                table: "AccessAttendeeType",
                column: "AttendeeTypesId");

            // This index serves lookups of the access rows for an event.
            migrationBuilder.CreateIndex(
                name: "IX_AccessEvent_EventsId",
                table: "AccessEvent",
                column: "EventsId");

            // ActivityLog.ClientId gets an index because it is a foreign key column.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityLog_ClientId",
                table: "ActivityLog",
                column: "ClientId");

            // This index on DateTime serves time-range queries on the activity log.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityLog_DateTime",
                table: "ActivityLog",
                column: "DateTime");

            // ApiTokens.Name is indexed but not unique, so several tokens may share a name.
            migrationBuilder.CreateIndex(
                name: "IX_ApiTokens_Name",
                table: "ApiTokens",
                column: "Name");

            // The unique index on Token makes each token string unique across all rows.
            migrationBuilder.CreateIndex(
                name: "IX_ApiTokens_Token",
                table: "ApiTokens",
                column: "Token",
                unique: true);

            // This single-column index covers lookups by user. The composite key already leads
            // with the location id.
            migrationBuilder.CreateIndex(
                name: "IX_ApplicationUserLocation_AssignedUsersId",
                table: "ApplicationUserLocation",
                column: "AssignedUsersId");

            // This index serves lookups of a role's claims.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            // The filter limits uniqueness to rows where NormalizedName is set. A plain unique
            // index on SQL Server would allow only one NULL.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true,
                filter: "[NormalizedName] IS NOT NULL");

            // This index serves lookups of a user's claims.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            // This index serves lookups of a user's external logins.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            // This index serves lookups of a role's users. The composite key already covers
            // lookups by user.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // EmailIndex is not unique, so the database allows several users with the same
            // normalized email.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            // This index serves lookups of users by current location.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUsers_CurrentLocationId",
                table: "AspNetUsers",
                column: "CurrentLocationId");

            // The filter allows many users without a normalized user name, while any set value
            // must be unique.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true,
                filter: "[NormalizedUserName] IS NOT NULL");

            // This index serves lookups of attendees by attendee type.
            migrationBuilder.CreateIndex(
                name: "IX_Attendees_AttendeeTypeId",
                table: "Attendees",
                column: "AttendeeTypeId");

            // A person can be an attendee of a given event only once. Rows with no PersonId are
            // outside the filter, so many anonymous attendees per event are allowed. Because
            // EventId leads this index, no separate EventId index is created.
            migrationBuilder.CreateIndex(
                name: "IX_Attendees_EventId_PersonId",
                table: "Attendees",
                columns: new[] { "EventId", "PersonId" },
                unique: true,
                filter: "[PersonId] IS NOT NULL");

            // PersonId is the second column of the composite index, so lookups by person need this
            // separate index.
            migrationBuilder.CreateIndex(
                name: "IX_Attendees_PersonId",
                table: "Attendees",
                column: "PersonId");

            // This index covers the document side of the join table.
            migrationBuilder.CreateIndex(
                name: "IX_AttendeeTypeDocument_DocumentsId",
                table: "AttendeeTypeDocument",
                column: "DocumentsId");

            // This index serves lookups of attendee types by default layout.
            migrationBuilder.CreateIndex(
                name: "IX_AttendeeTypes_DefaultLayoutId",
                table: "AttendeeTypes",
                column: "DefaultLayoutId");

            // Attendee type names are unique across the table.
            migrationBuilder.CreateIndex(
                name: "IX_AttendeeTypes_Name",
                table: "AttendeeTypes",
                column: "Name",
                unique: true);

            // Each attendee can hold at most one badge. Badges whose AttendeeId is NULL, including
            // those cleared by set-null, are outside the filter.
            migrationBuilder.CreateIndex(
                name: "IX_Badges_AttendeeId",
                table: "Badges",
                column: "AttendeeId",
                unique: true,
                filter: "[AttendeeId] IS NOT NULL");

            // Each person can hold at most one badge. Badges with no PersonId are not limited.
            migrationBuilder.CreateIndex(
                name: "IX_Badges_PersonId",
                table: "Badges",
                column: "PersonId",
                unique: true,
                filter: "[PersonId] IS NOT NULL");

            // This index serves lookups of badges by print layout.
            migrationBuilder.CreateIndex(
                name: "IX_Badges_PrintLayoutId",
                table: "Badges",
                column: "PrintLayoutId");

            // This index serves lookups of companies by client.
            migrationBuilder.CreateIndex(
                name: "IX_Companies_ClientId",
                table: "Companies",
                column: "ClientId");

            // This index serves lookups of companies by country.
            migrationBuilder.CreateIndex(
                name: "IX_Companies_CountryId",
                table: "Companies",
                column: "CountryId");

            // Company names are unique across all clients.
            migrationBuilder.CreateIndex(
                name: "IX_Companies_Name",
                table: "Companies",
                column: "Name",
                unique: true);

            // This is the index that makes each Key unique within one ConfigScope.
            migrationBuilder.CreateIndex(
                name: "IX_Config_Key_ConfigScope",
                table: "Config",
                columns: new[] { "Key", "ConfigScope" },
                unique: true);

            // This index serves lookups of control tasks by attendee type.
            migrationBuilder.CreateIndex(
                name: "IX_ControlTasks_AttendeeTypeId",
                table: "ControlTasks",
                column: "AttendeeTypeId");

            // Control task names are unique across the table.
            migrationBuilder.CreateIndex(
                name: "IX_ControlTasks_Name",
                table: "ControlTasks",
                column: "Name",
                unique: true);

            // IsoName is unique. The seed list satisfies this when the index is built.
            migrationBuilder.CreateIndex(
                name: "IX_Countries_IsoName",
                table: "Countries",
                column: "IsoName",
                unique: true);

            // Country Name is unique. Its nvarchar(450) size keeps the key within SQL Server's
            // index key limit.
            migrationBuilder.CreateIndex(
                name: "IX_Countries_Name",
                table: "Countries",
                column: "Name",
                unique: true);

            // This index covers the language side of the device-language join table.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceLanguage_LanguagesId",
                table: "DeviceLanguage",
                column: "LanguagesId");

            // This index serves lookups of devices by location.
            migrationBuilder.CreateIndex(
                name: "IX_Devices_LocationId",
                table: "Devices",
                column: "LocationId");

            // Each document can have one file per language. Because DocumentId leads this index,
            // it also serves lookups by document alone.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentFiles_DocumentId_LanguageId",
                table: "DocumentFiles",
                columns: new[] { "DocumentId", "LanguageId" },
                unique: true);

            // LanguageId is the second column of the composite index, so lookups by language need
            // this separate index.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentFiles_LanguageId",
                table: "DocumentFiles",
                column: "LanguageId");

            // This index serves lookups of documents by client.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_ClientId",
                table: "Documents",
                column: "ClientId");

            // Document names are unique across all clients.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_Name",
                table: "Documents",
                column: "Name",
                unique: true);

            // This index serves lookups of an event's access plan rows.
            migrationBuilder.CreateIndex(
                name: "IX_EventAccessPlan_EventId",
                table: "EventAccessPlan",
                column: "EventId");

            // This index serves lookups of events by attendee type.
            migrationBuilder.CreateIndex(
                name: "IX_Events_AttendeeTypeId",
                table: "Events",
                column: "AttendeeTypeId");

            // This index serves lookups of events by contact person.
            migrationBuilder.CreateIndex(
                name: "IX_Events_ContactPersonId",
                table: "Events",
                column: "ContactPersonId");

            // Description is indexed for searching but not unique, so two events can share a
            // description.
            migrationBuilder.CreateIndex(
                name: "IX_Events_Description",
                table: "Events",
                column: "Description");

            // EndDate has its own index, separate from StartDate.
            migrationBuilder.CreateIndex(
                name: "IX_Events_EndDate",
                table: "Events",
                column: "EndDate");

            // This index serves lookups of events by location.
            migrationBuilder.CreateIndex(
                name: "IX_Events_LocationId",
                table: "Events",
                column: "LocationId");

            // StartDate has its own index. A query filtering on both dates can use either index,
            // but not a combined one.
            migrationBuilder.CreateIndex(
                name: "IX_Events_StartDate",
                table: "Events",
                column: "StartDate");

            // This index serves lookups of events by status.
            migrationBuilder.CreateIndex(
                name: "IX_Events_Status",
                table: "Events",
                column: "Status");

            // An Identifier may be reused across FieldTarget values, but only once within each
            // value.
            migrationBuilder.CreateIndex(
                name: "IX_FieldDefinition_Identifier_FieldTarget",
                table: "FieldDefinition",
                columns: new[] { "Identifier", "FieldTarget" },
                unique: true);

            // This index serves lookups of invitations by event.
            migrationBuilder.CreateIndex(
                name: "IX_Invitations_EventId",
                table: "Invitations",
                column: "EventId");

            // This index serves lookups of invitations by person.
            migrationBuilder.CreateIndex(
                name: "IX_Invitations_PersonId",
                table: "Invitations",
                column: "PersonId");

            // This index serves lookups of jobs by status.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_Status",
                table: "Jobs",
                column: "Status");

            // This index serves lookups of jobs by type.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_Type",
                table: "Jobs",
                column: "Type");

            // Each locale name can be stored only once.
            migrationBuilder.CreateIndex(
                name: "IX_Languages_LocaleName",
                table: "Languages",
                column: "LocaleName",
                unique: true);

            // ClientId is not the leading column of either composite location index, so it gets
            // its own index for the foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_Locations_ClientId",
                table: "Locations",
                column: "ClientId");

            // This index serves lookups of locations by default printer.
            migrationBuilder.CreateIndex(
                name: "IX_Locations_DefaultPrinterId",
                table: "Locations",
                column: "DefaultPrinterId");

            // This index is not unique, so the database allows one client to have several
            // locations flagged as default.
            migrationBuilder.CreateIndex(
                name: "IX_Locations_IsDefault_ClientId",
                table: "Locations",
                columns: new[] { "IsDefault", "ClientId" });

            // A location name can be used once per client. The seeded location already has a name
            // under client 1.
            migrationBuilder.CreateIndex(
                name: "IX_Locations_Name_ClientId",
                table: "Locations",
                columns: new[] { "Name", "ClientId" },
                unique: true);

            // This index serves lookups of person-document rows by document.
            migrationBuilder.CreateIndex(
                name: "IX_PersonDocument_DocumentId",
                table: "PersonDocument",
                column: "DocumentId");

            // This index serves lookups of person-document rows by person.
            migrationBuilder.CreateIndex(
                name: "IX_PersonDocument_PersonId",
                table: "PersonDocument",
                column: "PersonId");

            // This index serves lookups of persons by address book.
            migrationBuilder.CreateIndex(
                name: "IX_Persons_AddressBookId",
                table: "Persons",
                column: "AddressBookId");

            // This index serves lookups of persons by company.
            migrationBuilder.CreateIndex(
                name: "IX_Persons_CompanyId",
                table: "Persons",
                column: "CompanyId");

            // This index serves lookups of persons by country.
            migrationBuilder.CreateIndex(
                name: "IX_Persons_CountryId",
                table: "Persons",
                column: "CountryId");

            // FirstName is nullable, and this index is not unique.
            migrationBuilder.CreateIndex(
                name: "IX_Persons_FirstName",
                table: "Persons",
                column: "FirstName");

            // This index serves lookups of persons by language.
            migrationBuilder.CreateIndex(
                name: "IX_Persons_LanguageId",
                table: "Persons",
                column: "LanguageId");

            // LastName is required and indexed, but not unique.
            migrationBuilder.CreateIndex(
                name: "IX_Persons_LastName",
                table: "Persons",
                column: "LastName");

            // This index is not unique, so the database allows several persons to point at the
            // same photo row.
            migrationBuilder.CreateIndex(
                name: "IX_Persons_PersonPhotoId",
                table: "Persons",
                column: "PersonPhotoId");

            // Two layouts can't point at the same file name.
            migrationBuilder.CreateIndex(
                name: "IX_PrintLayouts_FileName",
                table: "PrintLayouts",
                column: "FileName",
                unique: true);

            // Layout names are unique across the table.
            migrationBuilder.CreateIndex(
                name: "IX_PrintLayouts_Name",
                table: "PrintLayouts",
                column: "Name",
                unique: true);

            // This index serves lookups of layouts by type.
            migrationBuilder.CreateIndex(
                name: "IX_PrintLayouts_Type",
                table: "PrintLayouts",
                column: "Type");

            // This index serves lookups of workplaces by default badge printer.
            migrationBuilder.CreateIndex(
                name: "IX_Workplaces_DefaultBadgePrinterId",
                table: "Workplaces",
                column: "DefaultBadgePrinterId");

            // This index serves lookups of workplaces by default report printer.
            migrationBuilder.CreateIndex(
                name: "IX_Workplaces_DefaultReportPrinterId",
                table: "Workplaces",
                column: "DefaultReportPrinterId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down begins with join tables and tables that nothing else references. No foreign key
            // points at them, so they can be dropped first.
            migrationBuilder.DropTable(
                name: "AccessAttendeeType");

            migrationBuilder.DropTable(
                name: "AccessEvent");

            // ActivityLog is dropped here, ahead of Clients, which it references.
            migrationBuilder.DropTable(
                name: "ActivityLog");

            migrationBuilder.DropTable(
                name: "ApiTokens");

            migrationBuilder.DropTable(
                name: "ApplicationUserLocation");

            // The Identity child tables are dropped before AspNetRoles and AspNetUsers, which they
            // reference.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            migrationBuilder.DropTable(
                name: "AttendeeTypeDocument");

            // Badges is dropped before Attendees, Persons and PrintLayouts, because it references
            // all three.
            migrationBuilder.DropTable(
                name: "Badges");

            // ChangeLog, Config, FieldDefinition, Jobs and Log have no foreign keys in either
            // direction, so their place in this order is free.
            migrationBuilder.DropTable(
                name: "ChangeLog");

            migrationBuilder.DropTable(
                name: "Config");

            migrationBuilder.DropTable(
                name: "ControlTasks");

            migrationBuilder.DropTable(
                name: "DeviceLanguage");

            // DocumentFiles is dropped before Documents and Languages, which it references.
            migrationBuilder.DropTable(
                name: "DocumentFiles");

            migrationBuilder.DropTable(
                name: "EventAccessPlan");

            migrationBuilder.DropTable(
                name: "FieldDefinition");

            // Invitations is dropped before Events and Persons, which it references.
            migrationBuilder.DropTable(
                name: "Invitations");

            migrationBuilder.DropTable(
                name: "Jobs");

            migrationBuilder.DropTable(
                name: "Log");

            // PersonDocument is dropped before Documents and Persons, which it references.
            migrationBuilder.DropTable(
                name: "PersonDocument");

            // Workplaces is dropped before Printer, which its two foreign keys reference.
            migrationBuilder.DropTable(
                name: "Workplaces");

            // Access is dropped after its two join tables and before Locations.
            migrationBuilder.DropTable(
                name: "Access");

            migrationBuilder.DropTable(
                name: "AspNetRoles");

            // AspNetUsers is dropped only after all the tables that cascade from it are gone.
            migrationBuilder.DropTable(
                name: "AspNetUsers");

            // Attendees is dropped after Badges and before Events, AttendeeTypes and Persons.
            migrationBuilder.DropTable(
                name: "Attendees");

            // Devices is dropped after DeviceLanguage and before Locations.
            migrationBuilder.DropTable(
                name: "Devices");

            // Documents is dropped after all three tables that reference it, and before Clients.
            migrationBuilder.DropTable(
                name: "Documents");

            // Events is dropped before AttendeeTypes, Locations and Persons, which it references.
            migrationBuilder.DropTable(
                name: "Events");

            // AttendeeTypes is dropped after everything that references it, and before
            // PrintLayouts.
            migrationBuilder.DropTable(
                name: "AttendeeTypes");

            // Locations is dropped after Access, AspNetUsers, Devices and Events. The seeded
            // default location is removed with it.
            migrationBuilder.DropTable(
                name: "Locations");

            // Persons is dropped before the five tables it references: AddressBook, Companies,
            // Countries, Languages and PersonPhoto.
            migrationBuilder.DropTable(
                name: "Persons");

            // PrintLayouts is dropped after AttendeeTypes and Badges, which reference it.
            migrationBuilder.DropTable(
                name: "PrintLayouts");

            // Printer is dropped after Locations and Workplaces.
            migrationBuilder.DropTable(
                name: "Printer");

            migrationBuilder.DropTable(
                name: "AddressBook");

            // Companies is dropped after Persons and before Clients and Countries.
            migrationBuilder.DropTable(
                name: "Companies");

            migrationBuilder.DropTable(
                name: "Languages");

            migrationBuilder.DropTable(
                name: "PersonPhoto");

            // Clients is dropped after Locations, Companies, Documents and ActivityLog, which
            // reference it. The seeded client is removed with it.
            migrationBuilder.DropTable(
                name: "Clients");

            // Countries is dropped last, after Companies and Persons. The seeded country rows go
            // with it.
            migrationBuilder.DropTable(
                name: "Countries");
        }
    }
}
