using System;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Reflection;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Data
{
    /// <summary>
    /// Represents the database context for the SyveTor system.
    /// </summary>
    public sealed class ApplicationDbContext : IdentityDbContext<ApplicationUser, ApplicationRole, int>
    {
        /// <summary>
        /// The maximum permitted length of the data in change log entries.
        /// </summary>
        private const int MAX_VALUE_LENGTH = 128;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationDbContext"/> class.
        /// </summary>
        /// <param name="options">The options for the context.</param>    
        public ApplicationDbContext(DbContextOptions options) : base(options) 
        {
        }

        /// <summary>
        /// Gets a set that is used for Persons.
        /// </summary>
        public DbSet<Person> Persons => Set<Person>();

        /// <summary>
        /// Gets a set that is used for Companies.
        /// </summary>
        public DbSet<Company> Companies => Set<Company>();

        /// <summary>
        /// Gets a set that is used for Events.
        /// </summary>
        public DbSet<Event> Events => Set<Event>();

        /// <summary>
        /// Gets a set that is used for Invitations.
        /// </summary>
        public DbSet<Invitation> Invitations => Set<Invitation>();

        /// <summary>
        /// Gets a set that is used for Attendees.
        /// </summary>
        public DbSet<Attendee> Attendees => Set<Attendee>();

        /// <summary>
        /// Gets a set that is used for AttendeeTypes.
        /// </summary>
        public DbSet<AttendeeType> AttendeeTypes => Set<AttendeeType>();

        /// <summary>
        /// Gets a set that is used for Badges.
        /// </summary>
        public DbSet<Badge> Badges => Set<Badge>();

        /// <summary>
        /// Gets a set that is used for Countries.
        /// </summary>
        public DbSet<Country> Countries => Set<Country>();

        /// <summary>
        /// Gets a set that is used for Languages.
        /// </summary>
        public DbSet<Language> Languages => Set<Language>();

        /// <summary>
        /// Gets a set that is used for Clients.
        /// </summary>
        public DbSet<Client> Clients => Set<Client>();

        /// <summary>
        /// Gets a set that is used for locations.
        /// </summary>
        public DbSet<Location> Locations => Set<Location>();

        /// <summary>
        /// Gets a set that is used for the Activity log
        /// </summary>
        public DbSet<ActivityEntry> ActivityLog => Set<ActivityEntry>();

        /// <summary>
        /// Gets a set that is used for control tasks.
        /// </summary>
        public DbSet<ControlTask> ControlTasks => Set<ControlTask>();

        /// <summary>
        /// Gets a set that is used for configurations.
        /// </summary>
        public DbSet<Config> Config => Set<Config>();

        /// <summary>
        /// Gets a set that is used for print layouts.
        /// </summary>
        public DbSet<PrintLayout> PrintLayouts => Set<PrintLayout>();

        /// <summary>
        /// Gets a set that is used for printers.
        /// </summary>
        public DbSet<Printer> Printer => Set<Printer>();

        /// <summary>
        /// Gets a set that is used for Jobs.
        /// </summary>
        public DbSet<Job> Jobs => Set<Job>();

        /// <summary>
        /// Gets a set that is used for Workplaces
        /// </summary>
        public DbSet<Workplace> Workplaces => Set<Workplace>();

        /// <summary>
        /// Gets a set that is used for Access.
        /// </summary>
        public DbSet<Access> Access => Set<Access>();

        /// <summary>
        /// Gets a set that is used for Documents.
        /// </summary>
        public DbSet<Document> Documents => Set<Document>();

        /// <summary>
        /// Gets a set that is used for document files.
        /// </summary>
        public DbSet<DocumentFile> DocumentFiles => Set<DocumentFile>();

        /// <summary>
        /// Gets a set that is used for Document.
        /// </summary>
        public DbSet<PersonDocument> PersonDocument => Set<PersonDocument>();

        /// <summary>
        /// Gets a set that is used for the change log.
        /// </summary>
        public DbSet<ChangeEntry> ChangeLog => Set<ChangeEntry>();

        /// <summary>
        /// Gets a set that is used for devices.
        /// </summary>
        public DbSet<Device> Devices => Set<Device>();

        /// <summary>
        /// Gets a set that is used for field definitions.
        /// </summary>
        public DbSet<FieldDefinition> FieldDefinition => Set<FieldDefinition>();

        /// <summary>
        /// Gets a set that is used api tokens.
        /// </summary>
        public DbSet<ApiToken> ApiTokens => Set<ApiToken>();

        /// <summary>
        /// Gets a set that is used for free person fields.
        /// </summary>
        public DbSet<PersonFreeField> PersonFreeFields => Set<PersonFreeField>();

        /// <summary>
        /// Gets a set that is used for free company fields.
        /// </summary>
        public DbSet<CompanyFreeField> CompanyFreeFields => Set<CompanyFreeField>();

        /// <summary>
        /// Gets a set that is used for free event fields.
        /// </summary>
        public DbSet<EventFreeField> EventFreeFields => Set<EventFreeField>();

        /// <summary>
        /// Gets a set that is used for background service log.
        /// </summary>
        public DbSet<LogEntry> Log => Set<LogEntry>();

        /// <summary>
        /// Configures the database model.
        /// </summary>
        /// <param name="builder">The model builder.</param>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            // smalldatetime stores values to the minute and only covers 1900 to 2079. Seconds are
            // rounded, and dates outside that range fail on save.
            builder.Entity<ApiToken>()
                .Property(p => p.CreateDate).HasColumnType("smalldatetime");
            builder.Entity<ApiToken>()
                .Property(p => p.UseDate).HasColumnType("smalldatetime");
            builder.Entity<Event>()
                .Property(p => p.StartDate).HasColumnType("smalldatetime");
            builder.Entity<Event>()
                .Property(p => p.EndDate).HasColumnType("smalldatetime");
            builder.Entity<Company>()
                .Property(p => p.CreatedAt).HasColumnType("smalldatetime");
            builder.Entity<Person>()
                .Property(p => p.CreatedAt).HasColumnType("smalldatetime");
            // datetime2(0) keeps whole seconds, which gives finer timing than the smalldatetime
            // columns.
            builder.Entity<Person>()
                .Property(p => p.LastBooking).HasColumnType("datetime2(0)");
            builder.Entity<Person>()
                .Property(p => p.ImportDate).HasColumnType("smalldatetime");
            builder.Entity<Job>()
                .Property(p => p.CreatedAt).HasColumnType("datetime2(0)");
            builder.Entity<Job>()
                .Property(p => p.UpdatedAt).HasColumnType("datetime2(0)");
            builder.Entity<ActivityEntry>()
                .Property(p => p.DateTime).HasColumnType("datetime2(0)");
            builder.Entity<ChangeEntry>()
                .Property(p => p.Timestamp).HasColumnType("datetime2(0)");
            builder.Entity<PersonDocument>()
                .Property(p => p.Timestamp).HasColumnType("datetime2(0)");
            // The date type drops the time of day, so only the calendar day of ValidUntil is
            // stored.
            builder.Entity<PersonDocument>()
                .Property(p => p.ValidUntil).HasColumnType("date");
            builder.Entity<Workplace>()
                .Property(p => p.LastLogin).HasColumnType("datetime2(0)");
            builder.Entity<Attendee>()
                .Property(p => p.LastBooking).HasColumnType("datetime2(0)");
            builder.Entity<Attendee>()
                .Property(p => p.InvitationDate).HasColumnType("smalldatetime");
            builder.Entity<Badge>()
                .Property(p => p.CreatedAt).HasColumnType("smalldatetime");
            builder.Entity<Invitation>()
                .Property(p => p.UseDate).HasColumnType("smalldatetime");
            builder.Entity<Invitation>()
                .Property(p => p.SendDate).HasColumnType("smalldatetime");
            builder.Entity<Workplace>()
                .Property(p => p.LastLogin).HasColumnType("datetime2(0)");

            // Entity configuration classes are looked up in the assembly that contains this
            // context.
            var migrationsAssembly = Assembly.GetAssembly(typeof(ApplicationDbContext));
            if (migrationsAssembly == null)
            {
                throw new ArgumentNullException($"{nameof(migrationsAssembly)}",
                  $"Could not determine migrations assembly in {nameof(ApplicationDbContext)}");
            }

            // These configurations are applied after the column types above, so for the same
            // property a configuration class takes precedence over the settings made here.
            builder.ApplyConfigurationsFromAssembly(migrationsAssembly);

            // The Identity base mapping runs last, so for the user, role and related Identity
            // tables its settings win over anything configured earlier.
            base.OnModelCreating(builder);
        }

        /// <summary>
        /// Collects all the changes from the tracked entities and generates a log entry.
        /// </summary>
        /// <returns>The list of change entries ready to be saved.</returns>
        private IList<ChangeEntry> OnBeforeSaveChanges(string executingUserName = "Unknown")
        {
            // A single timestamp is taken once, so every change entry written by one save carries
            // the same local time.
            var now = DateTime.Now;

            // Changes are detected before the entries are read, so that entry states and modified
            // flags match the current property values.
            ChangeTracker.DetectChanges();
            IList<ChangeEntry> changeEntries = new List<ChangeEntry>();

            // Change entries are never audited themselves, so the log rows added for the second
            // save do not produce log rows of their own.
            foreach (var entry in ChangeTracker.Entries().Where(e => e.Entity is not ChangeEntry))
            {
                // This runs before the state filter, so every tracked person passes through it,
                // unchanged ones included.
                if (entry.Entity is Person person)
                {
                    Data.EntityConfiguration.PersonConfiguration.BeforeSave(Entry(person));
                }

                // Only added, modified and deleted entries can produce change entries.
                if (entry.State is EntityState.Unchanged or EntityState.Detached)
                {
                    continue;
                }

                // Entities that do not implement IAuditable are saved but never written to the
                // change log.
                if (entry.Entity is not IAuditable)
                {
                    continue;
                }
                foreach (var changeEntry in GetChangeEntry(entry, now, executingUserName))
                {
                    changeEntries.Add(changeEntry);
                }
            }

            return changeEntries;
        }

        /// <summary>
        /// Gets the reference data from an entity instance.
        /// </summary>
        /// <param name="o">The object instance to use.</param>
        /// <returns>The <see cref="ObjectType"/> and object id in a tuple.</returns>
        private static (ObjectType type, int id) GetReferenceData(object o) => o switch
        {
            Person p => (ObjectType.Person, p.Id),
            Company c => (ObjectType.Company, c.Id),
            Event e => (ObjectType.Event, e.Id),
            _ => (ObjectType.Person, 0),
        };       

        /// <summary>
        /// Gets a change entry for an attendee object.
        /// </summary>
        /// <param name="entity">The attendee object.</param>
        /// <param name="state">The state of the entity change.</param>
        /// <returns>The generated change entry.</returns>
        private static ChangeEntry GetChangeEntry(Attendee entity, EntityState state)
        {
            // The field name is the display name of the event's attendee collection, or
            // "Attendees" if none is defined.
            var fieldName = entity.GetDisplayName((Event x) => x.Attendees) ?? "Attendees";
            var ce = new ChangeEntry
            {
                ObjectType = ObjectType.Event,
                ObjectReference = entity.EventId,
                FieldName = fieldName
            };

            // Only Added and Deleted reach this method; any other state leaves Action and both
            // values unset.
            if (state == EntityState.Added)
            {
                ce.Action = ChangeAction.Add;
                ce.NewValue = CropString(entity.FullName, MAX_VALUE_LENGTH);
            }
            else if (state == EntityState.Deleted)
            {
                ce.Action = ChangeAction.Delete;
                ce.OldValue = CropString(entity.FullName, MAX_VALUE_LENGTH);
            }
            return ce;
        }

        /// <summary>
        /// Performs logic to get the current <see cref="ChangeEntry"/>s from a <see cref="EntityEntry"/>.
        /// </summary>
        /// <param name="entry">The entity entry to get change entries from.</param>
        /// <param name="now">The timestamp that should be used for the change entry.</param>
        /// <returns>The generated change entries.</returns>
        private IEnumerable<ChangeEntry> GetChangeEntry(EntityEntry entry, DateTime now, string userName = "Unknown")
        {       
            IList<ChangeEntry> changeEntries = new List<ChangeEntry>();


            // special case for attendees, we log this as change of Event
            if (entry.Entity is Attendee attendee && entry.State != EntityState.Modified)
            {
                var ce = GetChangeEntry(attendee, entry.State);
                ce.Timestamp = now;
                ce.User = userName;
   
                // An event id below 1 means the event is being inserted in the same save and has
                // no database id yet. The entry keeps the event so that OnAfterSaveChanges can
                // read the id after the first save.
                if (entry.State == EntityState.Added && attendee.EventId < 1)
                {
                    // Event is added at the same time, we need to load it into the change log to be able to assign id later
                    ce.IsAdded = true;
                    ce.Entity = attendee.Event;
                }
                changeEntries.Add(ce);
                return changeEntries;
            }

            (var type, var id) = GetReferenceData(entry.Entity);

            Type entityType = entry.Entity.GetType();

            foreach (var prop in entry.Properties)
            {
                if (entry.State == EntityState.Modified && !prop.IsModified)
                {
                    continue;
                }

                // Temporary values are placeholders until the database assigns them. Shadow
                // properties have no CLR member, and keys are already recorded as ObjectReference,
                // so none of these are logged.
                if (prop.IsTemporary || prop.Metadata.IsShadowProperty() || prop.Metadata.IsKey())
                {
                    continue;
                }

                // This is null when the model property has no matching CLR property, and such a
                // property is then always logged.
                var clrProperty = entityType.GetProperty(prop.Metadata.Name);

                if (clrProperty != null && Attribute.IsDefined(clrProperty, typeof(Shared.Attributes.IgnoreChangeLogAttribute)))
                {
                    continue;
                }

                ChangeEntry cEntry;

                // A new entity's property that is null produces no entry, because it also fails
                // the Modified and Deleted checks and reaches the continue.
                if (entry.State == EntityState.Added && prop.CurrentValue != null)
                {
                    // IsAdded and Entity are set because the id is not yet known here.
                    // OnAfterSaveChanges overwrites ObjectReference with the id generated by the
                    // first save.
                    cEntry = new ChangeEntry
                    {
                        Action = ChangeAction.Create,
                        NewValue = CropString(Convert.ToString(prop.CurrentValue), MAX_VALUE_LENGTH),
                        IsAdded = true,
                        Entity = entry.Entity,
                        User = userName
                    };
                }
                else if (entry.State == EntityState.Modified)
                {
                    cEntry = new ChangeEntry
                    {
                        Action = ChangeAction.Edit,
                        User = userName
                    };

                    // A null on either side leaves that value null. For example, setting a field
                    // that was null to "A" logs OldValue null and NewValue "A".
                    if (prop.CurrentValue != null)
                    {
                        cEntry.NewValue = CropString(Convert.ToString(prop.CurrentValue), MAX_VALUE_LENGTH);
                    }
                    if (prop.OriginalValue != null)
                    {
                        cEntry.OldValue = CropString(Convert.ToString(prop.OriginalValue), MAX_VALUE_LENGTH);
                    }
                }
                else if (entry.State == EntityState.Deleted)
                {
                    // For a deleted entity the current value is recorded as the old value, because
                    // it is the last value the row had.
                    cEntry = new ChangeEntry
                    {
                        Action = ChangeAction.Remove,
                        User = userName,
                        OldValue = CropString(Convert.ToString(prop.CurrentValue), MAX_VALUE_LENGTH)
                    };
                }
                else
                {
                    continue;
                }

                // The display name is used when one is defined; otherwise the raw property name is
                // used.
                var fieldName = prop.Metadata.Name.GetDisplayName(entityType) ?? prop.Metadata.Name;

                // For types other than Person, Company and Event, GetReferenceData yields Person
                // and 0. Only IsAdded entries get a real reference afterwards.
                cEntry.ObjectType = type;
                cEntry.ObjectReference = id;
                cEntry.Timestamp = now;
                cEntry.User = userName;
                cEntry.FieldName = fieldName;
                changeEntries.Add(cEntry);
            }

            return changeEntries;
        }

        /// <summary>
        /// If <paramref name="changeEntries"/> is not empty, this method will
        /// save the changes in the change log again.
        /// </summary>
        /// <param name="changeEntries">The changes to save.</param>
        private void OnAfterSaveChanges(ICollection<ChangeEntry> changeEntries)
        {
            // With no entries, nothing is added and the context is left untouched.
            if (changeEntries.Count == 0)
            {
                return;
            }

            foreach (var ce in changeEntries)
            {
                // This must run after the first save, because only then does the inserted entity
                // carry its database-generated id.
                if (ce.IsAdded)
                {
                    // if new connected entry, need to update reference and base entry id
                    ce.ObjectReference = (ce.Entity switch
                    {
                        IEntity entity => entity.Id,
                        null => throw new ArgumentNullException(nameof(Entity)),
                        _ => throw new InvalidOperationException()
                    });

                }                
            }

            // The entries are only tracked here; the caller's second save writes them.
            ChangeLog.AddRange(changeEntries);     
        }

        /// <summary>
        /// Crops a string to the specified length.
        /// </summary>
        /// <param name="input">The string to crop.</param>
        /// <param name="maxLength">The maximum length of the string.</param>
        /// <returns>The string cropped to <paramref name="maxLength"/>.</returns>
        private static string? CropString(string? input, int maxLength)
        {
            // A null input stays null, so a missing value is stored as null and not as an empty
            // string.
            if (input == null)
            {
                return null;  
            }
            // Strings at or below the limit are returned as they are. For example, a 128-character
            // value is kept whole.
            if (input.Length <= maxLength)
            {
                return input;
            } 
            // Longer strings keep only their first maxLength characters. For example, 200
            // characters become the first 128.
            return input[..maxLength];
        }

        /// <summary>
        /// Built in string soundex function
        /// </summary>
        /// <param name="input">An arbitrary string</param>
        /// <returns>A soundex string</returns>
        [DbFunction("SOUNDEX", Schema = "", IsBuiltIn = true)]
        public static string Soundex(string input) => throw new NotImplementedException("Build in DB Function");


        /// <summary>
        /// Built in string difference function
        /// </summary>
        /// <param name="input1">An arbitrary string</param>
        /// <param name="input2">A second arbitrary string</param>
        [DbFunction("DIFFERENCE", Schema = "", IsBuiltIn = true)]
        public static string Difference(string input1, string input2) 
            => throw new NotImplementedException("Build in DB Function");

        /// <summary>
        /// Saves all changes made in this <see cref="DbContext"/> to the database.
        /// </summary>
        /// <param name="acceptAllChangesOnSuccess">
        /// Indicates whether <see cref="ChangeTracker.AcceptAllChanges()"/> is called after the changes have
        /// been sent successfully to the database.
        /// </param>
        /// <returns>
        /// The number of state entries written to the database.
        /// </returns>
        /// <remarks>
        ///     See <see href="https://aka.ms/efcore-docs-change-tracking">EF Core change tracking</see> for more information and examples.
        /// </remarks>
        public new int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            // Without a user name the log records "Unknown".
            var changeEntries = OnBeforeSaveChanges();
            // The log is built before saving, while original values and entity states are still
            // available. After a save with acceptance, they are reset.
            return InternalSaveChanges(changeEntries, acceptAllChangesOnSuccess);
        }

        /// <summary>
        /// Saves all changes made in this context to the database.
        /// </summary>
        /// <returns>
        /// The number of state entries written to the database.
        /// </returns>
        /// <exception cref="DbUpdateException">
        /// An error is encountered while saving to the database.
        /// </exception>
        /// <exception cref="DbUpdateConcurrencyException">
        /// A concurrency violation is encountered while saving to the database.
        /// A concurrency violation occurs when an unexpected number of rows are affected during save.
        /// This is usually because the data in the database has been modified since it was loaded into memory.
        /// </exception>
        /// <remarks>
        ///     See <see href="https://aka.ms/efcore-docs-change-tracking">EF Core change tracking</see> for more information and examples.
        /// </remarks>
        public override int SaveChanges()
        {
            // Without a user name the log records "Unknown".
            var changeEntries = OnBeforeSaveChanges();
            return InternalSaveChanges(changeEntries);
        }

        /// <summary>
        /// Saves all changes made in this <see cref="DbContext"/> to the database.
        /// </summary>
        /// <param name="executingUserName">The user that triggered the save changes call.</param>
        /// <param name="acceptAllChangesOnSuccess">
        /// Indicates whether <see cref="ChangeTracker.AcceptAllChanges()"/> is called after the changes have
        /// been sent successfully to the database.
        /// </param>
        /// <returns>
        /// The number of state entries written to the database.
        /// </returns>
        /// <remarks>
        ///     See <see href="https://aka.ms/efcore-docs-change-tracking">EF Core change tracking</see> for more information and examples.
        /// </remarks>
        public int SaveChanges(string executingUserName, bool acceptAllChangesOnSuccess)
        {
            // The given name is stored as User on every change entry of this save.
            var changeEntries = OnBeforeSaveChanges(executingUserName);
            return InternalSaveChanges(changeEntries, acceptAllChangesOnSuccess);
        }

        /// <summary>
        /// Saves all changes made in this context to the database.
        /// </summary>
        /// <param name="executingUserName">The user that triggered the save changes call.</param>
        /// <returns>
        /// The number of state entries written to the database.
        /// </returns>
        /// <exception cref="DbUpdateException">
        /// An error is encountered while saving to the database.
        /// </exception>
        /// <exception cref="DbUpdateConcurrencyException">
        /// A concurrency violation is encountered while saving to the database.
        /// A concurrency violation occurs when an unexpected number of rows are affected during save.
        /// This is usually because the data in the database has been modified since it was loaded into memory.
        /// </exception>
        /// <remarks>
        ///     See <see href="https://aka.ms/efcore-docs-change-tracking">EF Core change tracking</see> for more information and examples.
        /// </remarks>
        public int SaveChanges(string executingUserName)
        {
            // The given name is stored as User on every change entry of this save.
            var changeEntries = OnBeforeSaveChanges(executingUserName);
            return InternalSaveChanges(changeEntries);
        }

        /// <summary>
        /// Internal logic for saving changes.
        /// </summary>
        /// <param name="changeEntries">The change entries that will be saved.</param>
        /// <param name="acceptAllChangesOnSuccess">Indicates whether <see cref="ChangeTracker.AcceptAllChanges()"/> is called after the changes have
        /// been sent successfully to the database.</param>
        /// <returns>The number of state entries written to the database by the first save.</returns>
        private int InternalSaveChanges(ICollection<ChangeEntry> changeEntries, bool? acceptAllChangesOnSuccess = null)
        {
            // The entity changes and the log rows go out in two separate base saves. Unless the
            // caller has an open transaction, the first can commit while the second fails.
            var affectedRows = InternalSaveChanges(acceptAllChangesOnSuccess);

            // With nothing to log, the second round trip is skipped.
            if (!changeEntries.Any())
            {
                return affectedRows;
            }

            OnAfterSaveChanges(changeEntries);
            // This second save writes the change entries added by OnAfterSaveChanges.
            InternalSaveChanges(acceptAllChangesOnSuccess);
            // Only the count from the first save is returned, so log rows are never included in
            // the result.
            return affectedRows;
        }

        /// <summary>
        /// Internal logic for saving changes.
        /// </summary>
        /// <param name="acceptAllChangesOnSuccess">Indicates whether <see cref="ChangeTracker.AcceptAllChanges()"/> is called after the changes have
        /// been sent successfully to the database.</param>
        /// <returns>The result of SaveChanges.</returns>
        private int InternalSaveChanges(bool ? acceptAllChangesOnSuccess = null)
        {
            // Null selects the parameterless base overload, so each public overload keeps the same
            // base behaviour it would have had without auditing.
            return acceptAllChangesOnSuccess switch
            {
                null => base.SaveChanges(),
                _ => base.SaveChanges(acceptAllChangesOnSuccess.Value)
            };
        }

        /// <summary>
        /// Asynchronously saves all changes made in this <see cref="DbContext"/> to the database.
        /// </summary>
        /// <param name="acceptAllChangesOnSuccess">
        /// Indicates whether <see cref="ChangeTracker.AcceptAllChanges()"/> is called after the changes have been sent successfully to the database.
        /// </param>
        /// <param name="cancellationToken">A <see cref="CancellationToken" /> to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous save operation. The task result contains the number of state entries written to the database.</returns>
        /// <exception cref="DbUpdateException"> An error is encountered while saving to the database.</exception>
        /// <exception cref="DbUpdateConcurrencyException">A concurrency violation is encountered while saving to the database. A concurrency violation occurs when an unexpected number of rows are affected during save. This is usually because the data in the database has been modified since it was loaded into memory.</exception>
        /// <remarks>
        ///     See <see href="https://aka.ms/efcore-docs-change-tracking">EF Core change tracking</see> for more information and examples.
        /// </remarks>
        public new Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            // The log is gathered synchronously before any awaiting, so it reflects the tracker as
            // it was when the call was made.
            var changeEntries = OnBeforeSaveChanges();
            return InternalSaveChangesAsync(changeEntries, acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>
        /// Asynchronously saves all changes made in this <see cref="DbContext"/> to the database.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken" /> to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous save operation. The task result contains the number of state entries written to the database.</returns>
        /// <exception cref="DbUpdateException"> An error is encountered while saving to the database.</exception>
        /// <exception cref="DbUpdateConcurrencyException">A concurrency violation is encountered while saving to the database. A concurrency violation occurs when an unexpected number of rows are affected during save. This is usually because the data in the database has been modified since it was loaded into memory.</exception>
        /// <remarks>
        ///     See <see href="https://aka.ms/efcore-docs-change-tracking">EF Core change tracking</see> for more information and examples.
        /// </remarks>
        public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            // Without a user name the log records "Unknown".
            var changeEntries = OnBeforeSaveChanges();
            return InternalSaveChangesAsync(changeEntries, null, cancellationToken);
        }

        /// <summary>
        /// Asynchronously saves all changes made in this <see cref="DbContext"/> to the database.
        /// </summary>
        /// <param name="executingUserName">The user that triggered the save changes call.</param>
        /// <param name="acceptAllChangesOnSuccess">
        /// Indicates whether <see cref="ChangeTracker.AcceptAllChanges()"/> is called after the changes have been sent successfully to the database.
        /// </param>
        /// <param name="cancellationToken">A <see cref="CancellationToken" /> to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous save operation. The task result contains the number of state entries written to the database.</returns>
        /// <exception cref="DbUpdateException"> An error is encountered while saving to the database.</exception>
        /// <exception cref="DbUpdateConcurrencyException">A concurrency violation is encountered while saving to the database. A concurrency violation occurs when an unexpected number of rows are affected during save. This is usually because the data in the database has been modified since it was loaded into memory.</exception>
        /// <remarks>
        ///     See <see href="https://aka.ms/efcore-docs-change-tracking">EF Core change tracking</see> for more information and examples.
        /// </remarks>
        public Task<int> SaveChangesAsync(string executingUserName, bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            // The given name is stored as User on every change entry of this save.
            var changeEntries = OnBeforeSaveChanges(executingUserName);
            return InternalSaveChangesAsync(changeEntries, acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>
        /// Asynchronously saves all changes made in this <see cref="DbContext"/> to the database.
        /// </summary>
        /// <param name="executingUserName">The user that triggered the save changes call.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken" /> to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous save operation. The task result contains the number of state entries written to the database.</returns>
        /// <exception cref="DbUpdateException"> An error is encountered while saving to the database.</exception>
        /// <exception cref="DbUpdateConcurrencyException">A concurrency violation is encountered while saving to the database. A concurrency violation occurs when an unexpected number of rows are affected during save. This is usually because the data in the database has been modified since it was loaded into memory.</exception>
        /// <remarks>
        ///     See <see href="https://aka.ms/efcore-docs-change-tracking">EF Core change tracking</see> for more information and examples.
        /// </remarks>
        public Task<int> SaveChangesAsync(string executingUserName, CancellationToken cancellationToken = default)
        {
            // The given name is stored as User on every change entry of this save.
            var changeEntries = OnBeforeSaveChanges(executingUserName);
            return InternalSaveChangesAsync(changeEntries, null, cancellationToken);
        }

        /// <summary>
        /// Internal logic for saving changes.
        /// </summary>
        /// <param name="changeEntries">The change entries that will be saved.</param>
        /// <param name="acceptAllChangesOnSuccess">Indicates whether <see cref="ChangeTracker.AcceptAllChanges()"/> is called after the changes have
        /// been sent successfully to the database.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken" /> to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous save operation. The task result contains the number of state entries written to the database.</returns>
        private async Task<int> InternalSaveChangesAsync(ICollection<ChangeEntry> changeEntries, bool? acceptAllChangesOnSuccess = null, CancellationToken cancellationToken = default)
        {
            // As in the synchronous path, the first save must finish before generated ids can be
            // copied into the log entries.
            var affectedRows = await InternalSaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);

            // With nothing to log, the second round trip is skipped.
            if (!changeEntries.Any())
            {
                return affectedRows;
            }            

            OnAfterSaveChanges(changeEntries);
            // This second save writes the log rows. The same cancellation token applies to both
            // saves, so a cancellation between them leaves the data saved without its log.
            await InternalSaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            // Only the count from the first save is returned.
            return affectedRows;
        }

        /// <summary>
        /// Internal logic for saving changes.
        /// </summary>
        /// <param name="acceptAllChangesOnSuccess">Indicates whether <see cref="ChangeTracker.AcceptAllChanges()"/> is called after the changes have
        /// been sent successfully to the database.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken" /> to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous save operation. The task result contains the number of state entries written to the database.</returns>
        private Task<int> InternalSaveChangesAsync(bool? acceptAllChangesOnSuccess = null, CancellationToken cancellationToken = default)
        {
            // Null selects the parameterless base overload, matching the public overload that was
            // called.
            return acceptAllChangesOnSuccess switch
            {
                null => base.SaveChangesAsync(cancellationToken),
                _ => base.SaveChangesAsync(acceptAllChangesOnSuccess.Value, cancellationToken)
            };
        }
    }
}
