/*
 * Manages document records and the files behind them under the data path: uploaded files are taken
 * from the current user's folder below UploadsDir, renamed with document and language ids, moved
 * into DocumentsDir, and the matching DocumentFile row is updated. Report files also get JPEG page
 * previews in a folder named by the file row's id. GeneratePdf fills a report template with
 * person, company and event data plus a signature and exports it into a Signed subfolder, while
 * DeleteFileAsync removes a file row together with its files and preview folder.
 * CombineWithinFolder guards uploaded names and template names before they are joined to a path.
 */
using FastReport;
using FastReport.Export.Pdf;
using Mapster;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services
{
    public class DocumentService
    {
        private const string PUBLIC_DIR = "public/uploads";
        private const string TEMP_DIR = "temp";
        private const string DOCUMENTS_DIR = "documents";

        /// <summary>
        /// Uploads land in a per-user subfolder of UploadsDir, as this class and CsvImportService
        /// combine it with the current user id; DocumentsDir holds moved files, preview folders and
        /// the Signed folder.
        /// </summary>
        public static string UploadsDir   => Path.Combine(AppHelpers.GetDataPath(), PUBLIC_DIR, TEMP_DIR);
        public static string DocumentsDir => Path.Combine(AppHelpers.GetDataPath(), PUBLIC_DIR, DOCUMENTS_DIR);
        /// <summary>
        /// DocumentsRoute is relative, without the data path, unlike the two directories above.
        /// </summary>
        public static string DocumentsRoute => Path.Combine(PUBLIC_DIR, DOCUMENTS_DIR);

        // ------------------------------------------------------------------------------------------------------------

        private readonly ILogger<DocumentService> _logger;
        private readonly HttpContextService _httpContextService;
        private readonly DocumentRepository _documentRepository;
        private readonly DocumentFileRepository _fileRepository;
        private readonly LanguageRepository _languageRepository;
        /// <summary>
        /// Kept for LoadReportData, which opens its own context instead of going through a
        /// repository.
        /// </summary>
        private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
        

        public DocumentService(IDbContextFactory<ApplicationDbContext> contextFactory, HttpContextService httpContextService, ILogger<DocumentService> logger)
        {
            _contextFactory = contextFactory;
            _httpContextService = httpContextService;
            _logger = logger;

            _documentRepository = new DocumentRepository(contextFactory);
            _fileRepository = new DocumentFileRepository(contextFactory);
            _languageRepository = new LanguageRepository(contextFactory);
        }

        // ------------------------------------------------------------------------------------------------------------

        public async Task<EditDocumentDto> CreateEditDto(int id, CancellationToken ct = default)
        {
            // return existing document
            if (id > 0)
                return await _documentRepository.CreateEditDto(id, ct);

            // new document
            return new EditDocumentDto();
        }

        // ------------------------------------------------------------------------------------------------------------

        public Task<int> SaveEditDto(int id, EditDocumentDto data, CancellationToken ct = default) => _documentRepository.SaveEditDto(id, data, ct);

        public Task<bool> AnyAsync(DocumentType type, CancellationToken ct = default) => _documentRepository.AnyAsync(type, ct);


        public async Task AddOrUpdateReportFile(EditDocumentDto doc, string uploadedFileName, int languageId)
        {
            // The upload must resolve inside the current user's folder, otherwise
            // CombineWithinFolder throws before anything is changed.
            var oldFile = CombineWithinFolder(Path.Combine(UploadsDir, _httpContextService.GetCurrentUserId()), uploadedFileName);
            int defaultLanguageId = await _languageRepository.GetDefaultIdAsync();
            if (languageId <= 0) languageId = defaultLanguageId;

            DocumentFile file = new ();
            // Reusing an existing row for this document and language keeps its Id, so SaveAsync
            // updates rather than adds, and keeps its old file names for the cleanup below.
            if (await _fileRepository.AnyAsync(doc.Id, languageId))
            {
                // use existing file
                file = await _fileRepository.LoadAsync(doc.Id, languageId);
                // The old files are deleted only after the new one has been moved in.
            }
            else
            {
                file.DocumentId = doc.Id;
                file.LanguageId = languageId;
            }

            // Example: document 7, language 2 and upload "offer.frx" give "7_2_offer.frx"; if the
            // row held "7_2_old.frx", that file and its PDF name are deleted, while a row already
            // holding "7_2_offer.frx" keeps it, since the move overwrote it.
            var newFile = InternalMoveUploadedFile(oldFile, doc.Id, languageId);
            var newFileName = Path.GetFileName(newFile);
            DeleteReplacedDocumentFile(file, newFileName);

            // save filename
            file.FileName = newFileName;
            // The saved row's id names the preview folder, so the preview is built only after the
            // save; if preparing the report fails, the row and moved file are already in place.
            int fileId = await _fileRepository.SaveAsync(file.Id, file);
            GeneratePreviewImg(newFile, fileId);
            // temp files are now stale and will be deleted on next cleanup
        }

        public async Task AddOrUpdateVideoFile(EditDocumentDto doc, string uploadedFileName, int languageId)
        {
            var oldFile = CombineWithinFolder(Path.Combine(UploadsDir, _httpContextService.GetCurrentUserId()), uploadedFileName);
            int defaultLanguageId = await _languageRepository.GetDefaultIdAsync();
            // Same steps as AddOrUpdateReportFile without a preview; the fallback goes into a
            // separate local so the parameter keeps the caller's value.
            int localLanguageId = languageId <= 0 ? defaultLanguageId : languageId;

            DocumentFile file = new ();
            if (await _fileRepository.AnyAsync(doc.Id, localLanguageId))
            {
                // use existing file
                file = await _fileRepository.LoadAsync(doc.Id, localLanguageId);
            }
            else
            {
                file.DocumentId = doc.Id;
                file.LanguageId = localLanguageId;
            }

            var newFile = InternalMoveUploadedFile(oldFile, doc.Id, localLanguageId);
            var newFileName = Path.GetFileName(newFile);
            DeleteReplacedDocumentFile(file, newFileName);

            // save filename
            file.FileName = newFileName;
            await _fileRepository.SaveAsync(file.Id, file); 
        }

        public async Task<string?> GeneratePdf(AssignDocumentDto data)
        {
            // The template name comes from the caller, so it is resolved against DocumentsDir and
            // rejected if it leaves that folder.
            var fileName = CombineWithinFolder(DocumentsDir, data.FileName);

            Report report = new();
            try
            {
                // LoadReport sets type defaults first; LoadReportData and the signature then
                // overwrite the parameters they know, leaving the rest at those defaults.
                LoadReport(fileName, report);
                await LoadReportData(data, report);
                report.SetParameterValue("ImageData", data.SignatureData);

                // foldername = <data>/public/uploads/documents/Signed
                var outFileName = $"Person_{data.PersonId}_{DateTime.Now:yyMMdd-HHmm}_{Path.GetFileNameWithoutExtension(data.FileName)}.pdf";
                // Example output name: PersonId 12 and template "consent.frx" give
                // "Person_12_<yyMMdd-HHmm>_consent.pdf"; only this name is returned, not the
                // Signed folder path.
                var path = Path.Combine(DocumentsDir, "Signed");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                await report.PrepareAsync();
                report.Export(new PDFExport(), Path.Combine(path, outFileName));
                return outFileName;
            }
            finally
            {
                // Disposed in finally so the report is released when loading, preparing or export
                // throws.
                report?.Dispose();
            }
        }

        // ------------------------------------------------------------------------------------------------------------

        public async Task DeleteFileAsync(int documentId, int languageId, CancellationToken ct = default)
        {
            var (fileId, reportFileName) = await _fileRepository.DeleteAsync(documentId, languageId, ct);
            // A non-positive id from the repository ends the method without touching the file
            // system.
            if (fileId <= 0) return;

            // delete file from file system
            if (!string.IsNullOrEmpty(reportFileName))
            {
                var fileToDelete = Path.Combine(DocumentsDir, reportFileName);
                if (File.Exists(fileToDelete))
                    File.Delete(fileToDelete);

                // A PDF with the same base name next to the report file is removed as well.
                var pdfFileToDelete = Path.ChangeExtension(fileToDelete, ".pdf");
                if (File.Exists(pdfFileToDelete))
                    File.Delete(pdfFileToDelete);
            }

            // delete preview

            var previewPath = Path.Combine(DocumentsDir, $"{fileId}");
            // This is the per-row preview folder that GeneratePreviewImg fills, removed with its
            // contents.
            if (Directory.Exists(previewPath))
                Directory.Delete(previewPath, true);
        }

        public Task<int> DeleteAsync(int id, CancellationToken ct = default) => _documentRepository.DeleteAsync(id, ct);

        // ------------------------------------------------------------------------------------------------------------

        #region private methods

        private static string CombineWithinFolder(string baseDir, string fileName)
        {
            // GetFullPath resolves ".." first, so "../x.frx" fails; an absolute fileName replaces
            // the base in Path.Combine and fails unless it lies inside. The separator is added so
            // a sibling folder such as "documents2" does not pass as inside "documents".
            var fullBase = Path.GetFullPath(baseDir);
            var fullPath = Path.GetFullPath(Path.Combine(fullBase, fileName));
            var prefix = Path.EndsInDirectorySeparator(fullBase) ? fullBase : fullBase + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
                throw new ArgumentException("The file name is not valid.", nameof(fileName));
            return fullPath;
        }

        /// <summary>
        /// Deletes the record's old files once the new one has been moved in; a file of the same
        /// name was overwritten by the move and stays.
        /// </summary>
        private void DeleteReplacedDocumentFile(DocumentFile file, string newFileName)
        {
            // Case is ignored, so a new name differing only in letter case counts as the same file
            // and is kept.
            if (!string.Equals(file.FileName, newFileName, StringComparison.OrdinalIgnoreCase))
                DeleteDocumentFile(file);
        }

        private void DeleteDocumentFile(DocumentFile file)
        {
            // Both the stored file name and its PDF name are removed from DocumentsDir; blank
            // names are skipped.
            if (!string.IsNullOrWhiteSpace(file.FileName))
            {
                var path = Path.Combine(DocumentsDir, file.FileName);
                if (File.Exists(path))
                    File.Delete(path);
            }
                
            if (!string.IsNullOrWhiteSpace(file.FileNameAsPdf))
            {
                var path = Path.Combine(DocumentsDir, file.FileNameAsPdf);
                if (File.Exists(path))
                    File.Delete(path);
            }
        }

        private string InternalMoveUploadedFile(string oldFilePath, int documentId, int languageId)
        {
            if (!File.Exists(oldFilePath))
            {
                // The log gets the full path, while the exception carries only a general message.
                _logger.LogCritical($"The file '{oldFilePath}' could not be found.");
                throw new IOException("The uploaded file could not be found on the server!");  
            }

            // move and rename file
            var fileName = $"{documentId}_{languageId}_" + Path.GetFileName(oldFilePath);
            var newFilePath = Path.Combine(DocumentsDir, fileName);
            if (!Directory.Exists(DocumentsDir))
            {
                _logger.LogWarning($"The directory '{DocumentsDir}' is missing, creating missing dir.");
                Directory.CreateDirectory(DocumentsDir);
            }
            // Overwrite is on, so an earlier file for the same document, language and upload name
            // is replaced.
            File.Move(oldFilePath, newFilePath, true);
            return newFilePath;
        }

        private static void GeneratePreviewImg(string reportFile, int fileId)
        {
            var imgExport = new FastReport.Export.Image.ImageExport 
                { ImageFormat = FastReport.Export.Image.ImageExportFormat.Jpeg, JpegQuality = 95, Resolution = 200}; // resolution = dpi
            // With multiple files on, each report page is exported to its own JPEG, 200 dpi at
            // quality 95, listed in GeneratedFiles.
            imgExport.HasMultipleFiles = true;

            using var testReport = new Report();
            LoadReport(reportFile, testReport);
            if (!testReport.Prepare())
                throw new InvalidOperationException($"The report {reportFile} could not be prepared.");
            
            var fullFolderName = Path.Combine(DocumentsDir, $"{fileId}");
            // An existing preview folder is emptied first so pages of an earlier, longer version
            // do not remain.
            if (Directory.Exists(fullFolderName))
            {
                var di = new DirectoryInfo(fullFolderName);
                foreach (FileInfo file in di.GetFiles()) file.Delete();
                foreach (DirectoryInfo subDirectory in di.GetDirectories()) subDirectory.Delete(true);
            }
            else
            {
                Directory.CreateDirectory(fullFolderName);
            }
            // generate img into preview folder
            testReport.Export(imgExport, Path.Combine(fullFolderName, "export.jpg"));

            // rename img files
            for(int i = 0; i < imgExport.GeneratedFiles.Count; i++)
            {
                // Files are renamed by their index in GeneratedFiles: 00000.jpg, 00001.jpg and so
                // on.
                var oldName = imgExport.GeneratedFiles[i];
                var newName = Path.Combine(Path.GetDirectoryName(oldName), $"{i:D5}.jpg");
                File.Move(oldName, newName);
            }
        }

        private static void LoadReport(string fileName, Report report)
        {
            // Every string, DateTime, int and bool parameter gets a fixed default below;
            // parameters of other types keep what the template holds.
            report.Load(fileName);

            // set all parameters- otherwise the preview shows 'null' for strings etc.
            foreach (FastReport.Data.Parameter parameter in report.Parameters)
            {
                if (parameter.DataType == typeof(string))
                    report.SetParameterValue(parameter.Name, "");
                if (parameter.DataType == typeof(DateTime))
                    report.SetParameterValue(parameter.Name, new DateTime(2000,1,1));
                if (parameter.DataType == typeof(int))
                    report.SetParameterValue(parameter.Name, 0);
                if (parameter.DataType == typeof(bool))
                    report.SetParameterValue(parameter.Name, false);
            }
        }

        private async Task LoadReportData(AssignDocumentDto data, Report report)
        {
            report.SetParameterValue("ID", data.PersonId);
            // With PersonId 0 only ID is set, so a preview shows the defaults from LoadReport.
            if (data.PersonId == 0)
                return; // no need to try to load data (preview mode)

            await using var context = await _contextFactory.CreateDbContextAsync();
            Person? person = await context.Persons.FindAsync(data.PersonId);

            // An unknown person leaves the person and company parameters at their defaults; the
            // event is still looked up.
            if (person != null)
            {
                report.SetParameterValue("FirstName", person.FirstName ?? string.Empty);
                report.SetParameterValue("LastName", person.LastName ?? string.Empty);
                report.SetParameterValue("Address", person.Address ?? string.Empty);
                report.SetParameterValue("ZipCode", person.ZipCode ?? string.Empty);
                report.SetParameterValue("City", person.City ?? string.Empty);
                report.SetParameterValue("Country", person.Country?.Name ?? string.Empty);
                report.SetParameterValue("PhoneNumber", person.PhoneNumber ?? string.Empty);
                report.SetParameterValue("EmailAddress", person.EmailAddress ?? string.Empty);

                // The company is looked up by the person's CompanyId, so its parameters are filled
                // only for a person with a matching company.
                Company? company = await context.Companies.FindAsync(person.CompanyId);

                if (company != null)
                {
                    report.SetParameterValue("CompanyName", company.Name);
                    report.SetParameterValue("CompanyAddress", company.Address ?? string.Empty);
                    report.SetParameterValue("CompanyZipCode", company.ZipCode ?? string.Empty);
                    report.SetParameterValue("CompanyCity", company.City ?? string.Empty);
                    report.SetParameterValue("CompanyCountry", company.Country?.Name ?? string.Empty);
                }
            }

            // ContactPerson is included so its name, email and phone can be read; an unknown
            // EventId leaves those four parameters at their defaults.
            var visitEvent = await context.Events.Include(p => p.ContactPerson).FirstOrDefaultAsync(p => p.Id == data.EventId);
            if (visitEvent != null)
            {
                report.SetParameterValue("ContactPerson", visitEvent.ContactPerson?.FullName ?? string.Empty);
                report.SetParameterValue("ContactPersonEmail", visitEvent.ContactPerson?.EmailAddress ?? string.Empty);
                report.SetParameterValue("ContactPersonPhone", visitEvent.ContactPerson?.PhoneNumber ?? string.Empty);
                report.SetParameterValue("EventDescription", visitEvent.Description ?? string.Empty);
            }
        }

        #endregion
    }
}
