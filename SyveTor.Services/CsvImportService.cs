/*
 * Imports persons from a semicolon-separated file that the current user uploaded into their own
 * folder under DocumentService.UploadsDir. ImportPersonsAsync checks the path, opens the file and
 * pulls rows lazily from GetRecords, which fills one ImportPersonDto per line by matching header
 * names to property names. Each record then goes through ImportPerson, which takes a person dto
 * from the repository, saves its company through ImportCompany, looks up country ids, validates,
 * and saves only a valid person. The license count caps how many rows are processed, and
 * GetExamplePersonCsv writes a header and sample row in the format GetRecords reads.
 */
using FluentValidation.Results;
using Mapster;
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Services.Validation;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;
using System.Data;
using System.Reflection;
using CompanyRepository = SyveTor.Data.Repositories.CompanyRepository;
// ReSharper disable InconsistentNaming

namespace SyveTor.Services
{
    /// <summary>
    /// Business logic for CSV file imports
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    public class CsvImportService
    {
        #region struct PersonImportResult

        /// <summary>
        /// Outcome of one imported row: the edit dto as built from the file and the validator's
        /// verdict; when ValidationResult.IsValid is false, the person was not saved.
        /// </summary>
        public struct PersonImportResult
        {
            public PersonEditDto EditDto { get; set; }
            public ValidationResult ValidationResult { get; set; }
        }

        #endregion

        // ------------------------------------------------------------------------------------------------------------

        #region define logger messages

        private static readonly Action<ILogger, string, Exception?> BadData =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(2), "CsvImport bad data in row {rowNumber}");

        /// <summary>
        /// Logged both for a header name that matches no ImportPersonDto property and, with "?" as
        /// the name, for a row whose field count differs from the header's.
        /// </summary>
        private static readonly Action<ILogger, string, Exception?> MissingField =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(3), "CsvImport missing field '{fieldName}'");

        private static readonly Action<ILogger, string, Exception?> ValidationFailed =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(4), "Validation failed: {validationMessage}");

        private static readonly Action<ILogger, string, Exception?> InvalidHeader =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(5), "CsvImport invalid headers: {headers}");

        #endregion

        // ------------------------------------------------------------------------------------------------------------

        #region fields and constructor

        private readonly ILogger<CsvImportService> _logger;
        private readonly CompanyRepository _companyRepository;
        private readonly HttpContextService _contextService;
        private readonly CountryRepository _countryRepository;
        private readonly LicenseService _licenseService;
        private readonly IMapper _mapper;
        private readonly PersonRepository _personRepository;
        private readonly PersonValidator _personValidator;
        /// <summary>
        /// StreamReader uses this encoding only when the file has no byte order mark; when it finds
        /// a mark, the detected encoding wins.
        /// </summary>
        private readonly System.Text.Encoding _defaultFileEncoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252)!;
        
        public CsvImportService(IServiceProvider serviceProvider, IDbContextFactory<ApplicationDbContext> contextFactory, LicenseService licenseService, HttpContextService contextService, IMapper mapper, ILogger<CsvImportService> logger)
        {
            _licenseService    = licenseService;
            _contextService = contextService;
            _mapper            = mapper;
            _logger            = logger;

            // The validator comes from the service provider, while the three repositories are
            // built here over the context factory rather than injected.
            _personValidator = serviceProvider.GetRequiredService<PersonValidator>();
            _personRepository = new PersonRepository(contextFactory);
            _companyRepository = new CompanyRepository(contextFactory);
            _countryRepository = new CountryRepository(contextFactory);
        }

        #endregion

        // ------------------------------------------------------------------------------------------------------------

        #region 'ImportPersonsAsync' and 'GetExamplePersonCsv' methods

        public async Task<IEnumerable<PersonImportResult>> ImportPersonsAsync(string fileName)
        {
            //https://stackoverflow.com/questions/12051906/non-random-file-encoding-in-c-sharp

            var userDir = Path.Combine(DocumentService.UploadsDir, _contextService.GetCurrentUserId());
            var fullPath = Path.Combine(userDir, fileName);
            // IsInsideFolder rejects names that resolve outside the user's folder, such as
            // "../other/file.csv", before the existence check runs.
            if (!IsInsideFolder(userDir, fullPath) || !File.Exists(fullPath))
            {
                throw new ServiceException($"Die Datei {fileName} konnte auf dem Server nicht gefunden werden.");
            }

            var results = new List<PersonImportResult>();
            using var reader = new StreamReader(fullPath, _defaultFileEncoding, true);

            // GetRecords is an iterator, so lines are read one at a time as the loop below
            // advances, while the reader is still open.
            var recordsToCreate = GetRecords(reader);
            var maxPersons = _licenseService.GetMaxPersons();
            var freePersons = _licenseService.GetOpenPersons();
            foreach (ImportPersonDto personToCreate in recordsToCreate)
            {
                // Checked before each row: with a positive maximum, 2 open slots and three valid
                // rows, rows one and two are saved, then the third iteration throws with
                // results.Count of 2; rows saved earlier stay saved.
                if (freePersons < 1) 
                    throw new ConstraintException($"Keine freien Personen mehr verfügbar, nur {results.Count} Person(en) wurden importiert.");

                PersonImportResult importResult = await ImportPerson(personToCreate);
                results.Add(importResult);
                // Only a valid row uses up a slot, since invalid rows are not saved; when
                // GetMaxPersons returns 0 or less the count is never lowered.
                if (maxPersons > 0 && importResult.ValidationResult.IsValid)
                    freePersons--;
            }

            return results;                
        }

        // ------------------------------------------------------------------------------------------------------------

        private IEnumerable<ImportPersonDto> 
            GetRecords(StreamReader reader)
        {
            int rowNum = 0;
            List<string> headerFields = [];
            var props = typeof(ImportPersonDto).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            while (!reader.EndOfStream)
            {
                rowNum++;
                string? line = reader.ReadLine();
                if (string.IsNullOrWhiteSpace(line))
                {
                    // A blank line after the header is skipped, but a blank first line means there
                    // is no header, so nothing is yielded.
                    if (rowNum != 1) continue;
                    InvalidHeader(_logger, "Invalid Header", null);
                    break;
                }

                // Fields are split on every semicolon with no quote handling or trimming, so a
                // value containing a semicolon changes the field count, and header names must
                // equal property names exactly, case included.
                var fields = line.Split(';');

                if (rowNum == 1)
                {
                    headerFields.AddRange(fields);
                    continue;
                }

                // A row whose field count differs from the header ends the whole enumeration, not
                // just that row; later rows are never read.
                if (fields.Length != headerFields.Count)
                {
                    MissingField(_logger, "?", null);
                    break;
                }

                var dto = new ImportPersonDto();
                for (int i = 0; i < headerFields.Count; i++)
                {
                    var field = headerFields[i];
                    var property = props.FirstOrDefault(f => f.Name == field);
                    if (property == null)
                    {
                        MissingField(_logger, field, null);
                        break;
                    }

                    if (i >= fields.Length)
                    {
                        BadData(_logger, field, null);
                        break;
                    }

                    // Every value is assigned as the raw string, so this relies on the matched
                    // ImportPersonDto properties being strings.
                    property.SetValue(dto, fields[i]);
                }

                yield return dto;
            }
        }

        // ------------------------------------------------------------------------------------------------------------

        public string GetExamplePersonCsv()
        {
            // The header is built from the same reflected property list that GetRecords matches
            // against, so the output can be read back by the import.
            var props = typeof(ImportPersonDto).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var example = new ImportPersonDto
            {
                ExternalPersonRef = "1234",
                FirstName = "John",
                LastName = "Doe",
                CompanyName = "Test GmbH",
                EmailAddress = "john.doe@example.com",
            };

            using TextWriter writer = new StringWriter();
            writer.WriteLine(string.Join(';', props.Select(p => p.Name)));
            for (int i = 0; i < props.Length; i++)
            {
                PropertyInfo property = props[i];
                // Properties not set in the example add an empty value, because concatenating null
                // yields an empty string; the row ends without a trailing separator or line break.
                writer.Write(property.GetValue(example) + (i + 1 < props.Length ? ";" : ""));
            }

            writer.Flush();
            return writer.ToString() ?? throw new InvalidOperationException();
        }

        #endregion

        // ------------------------------------------------------------------------------------------------------------

        #region Private methods

        private static bool IsInsideFolder(string baseDir, string path)
        {
            // The base gets a trailing separator so that a sibling folder sharing its prefix, e.g.
            // base ".../temp/u1" against ".../temp/u10/a.csv", does not count as inside;
            // GetFullPath also resolves ".." segments first.
            var fullBase = Path.GetFullPath(baseDir);
            if (!Path.EndsInDirectorySeparator(fullBase))
                fullBase += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
        }

        private async Task<PersonImportResult> ImportPerson(ImportPersonDto importDto, CancellationToken ct = default)
        {
            // Starts as the default struct and takes its EditDto from
            // FindOrCreateImportPersonAsync; every later step edits that dto in place.
            PersonImportResult result = default;
            var userName = _contextService.GetCurrentUser();
            result.EditDto = await _personRepository.FindOrCreateImportPersonAsync(importDto,ct);

            // The company is saved here, before the person is validated, so it is written even
            // when the person row is later rejected; its returned id becomes CompanyId.
            if (!string.IsNullOrWhiteSpace(importDto.CompanyName))
                result.EditDto.CompanyId = await ImportCompany(importDto, ct, userName);

            // Map all the other person data from import to edit dto
            _mapper.Map(importDto, result.EditDto);

            // Set after the mapping so they replace whatever the mapping copied into these
            // members.
            result.EditDto.ImportDate = DateTime.Now;
            result.EditDto.Source = "CSV Import";
            result.EditDto.IsDeleted = false;
            if (!string.IsNullOrWhiteSpace(importDto.CountryIso))
                result.EditDto.CountryId = await _countryRepository.GetIdByIsoCodeAsync(importDto.CountryIso, ct);

            // validate
            result.ValidationResult = _personValidator.Validate(result.EditDto);
            if (!result.ValidationResult.IsValid)
            {
                foreach (ValidationFailure failure in result.ValidationResult.Errors)
                    ValidationFailed(_logger, failure.ErrorMessage, null);
            }
            else
            {
                // save- only if validation does NOT fail
                await _personRepository.SaveEditDto(result.EditDto.Id, result.EditDto, userName, ct);
            }

            return result;
        }

        // ------------------------------------------------------------------------------------------------------------

        private async Task<int> ImportCompany(ImportPersonDto personDto, CancellationToken ct, string userName)
        {
            // Id 0 marks a new company; the dto is replaced by the loaded one when a company with
            // this name exists.
            var companyEditDto = new EditCompanyDto { Id = 0 }; // default is new company

            if (await _companyRepository.AnyAsync(personDto.CompanyName, ct))
            {
                // existing company found- load edit dto
                companyEditDto = await _companyRepository.CreateEditDto(personDto.CompanyName, ct);
            }

            // The person dto is mapped onto the company dto after loading, so imported values
            // overwrite the stored ones for the members the mapping covers.
            _mapper.Map(personDto, companyEditDto);
            companyEditDto.IsDeleted = false;
            if (!string.IsNullOrWhiteSpace(personDto.CompanyCountryIso))
                companyEditDto.CountryId = await _countryRepository.GetIdByIsoCodeAsync(personDto.CompanyCountryIso, ct);

            // SaveEditDto's return value is taken as the company id that ImportPerson stores on
            // the person.
            return await _companyRepository.SaveEditDto(companyEditDto.Id, companyEditDto, userName, ct);
        }

        #endregion
    }
}
