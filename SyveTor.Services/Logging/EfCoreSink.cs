/*
 * A Serilog batched sink writes log events to the database's Log set through Entity Framework
 * Core, and an extension method registers it. For each batch it builds a fresh context from the
 * stored DbConfig, adds one LogEntry per event and saves all of them with a single SaveChanges
 * call.
 */
using System.Dynamic;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using SyveTor.Data;
using SyveTor.Shared.AppSettings;
using SyveTor.Shared.Entities;
using SyveTor.Data.Helpers;

namespace SyveTor.Services.Logging
{
    public class EfCoreSink : IBatchedLogEventSink
    {
        private readonly DbConfig _dbConfig;

        public EfCoreSink(DbConfig dbConfig)
        {
            // Fails while the logger is being configured, not at the first emitted batch.
            if (string.IsNullOrEmpty(dbConfig.DefaultConnection))
            {
                throw new InvalidOperationException("No connection string was found.");
            }
            _dbConfig = dbConfig;
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            var logList = new List<LogEntry>();

            foreach (var log in batch)
            {
                // Timestamp.DateTime drops the offset and keeps the event's clock time.
                logList.Add(new LogEntry
                {
                    Timestamp = log.Timestamp.DateTime,
                    Level = log.Level.ToString(),
                    Message = log.RenderMessage(),
                    Exception = log.Exception?.ToString(),
                });
            }

            await using var context = ContextFactory.BuildContext(_dbConfig);

            await context.Log.AddRangeAsync(logList);
            var res = await context.SaveChangesAsync();

            // SaveChanges returns the number of rows written, so a count different from the batch
            // size throws back into Serilog's batching layer.
            if (res != batch.Count)
            {
                throw new Exception("Ups");
            }
        }
    }

    public static class DbSinkExtensions
    {
        public static LoggerConfiguration EfCoreSink(
                  this LoggerSinkConfiguration loggerConfiguration,
                  DbConfig dbConfig,
                  BatchingOptions? options = null)
        {
            // Null options fall back to Serilog's default batching settings.
            options ??= new BatchingOptions();

            return loggerConfiguration.Sink(new EfCoreSink(dbConfig), options);
        }
    }
}
