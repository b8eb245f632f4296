using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using BeasBusiness.Data;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Others.Utils;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation
{
    /// <summary>
    /// Carries a plan's released attachments onto a new control card, resolving each copy name
    /// and every check-picture path from the <c>file_store</c> roots.
    /// </summary>
    /// <remarks>
    /// A picture and a copy behave differently, which is why this is not a transcription of the
    /// plan's own rows. A picture is only a path: a picture that is not a bare file name is
    /// dropped rather than stored in the form it arrived in. A copy is a file of its own, filed
    /// into the copies root under a numbered name; where the plan's original is not where the
    /// plan says, or cannot be filed, that document is left off the card.
    /// Everything is staged before the rows are built.
    /// </remarks>
    internal sealed class QcOrderPlanDocuments
    {
        private const string FileType = "A";
        private const string PictureDescription = "Picture";
        private const int ConfirmOncePerOrder = 2;
        private const string UniqueIdCounterVariable = "qs_uniqueid";
        private const string CopyCounterVariable = "qsdoctreecount";
        private const int FileNameColumnLength = 255;

        private readonly BeasDbContext beasContext;
        private readonly IFileStoreRootsRepository roots;

        private string? picturesRoot;
        private string? copiesRoot;
        private readonly List<string> filesOnDisk = new List<string>();

        internal QcOrderPlanDocuments(BeasDbContext beasContext, IFileStoreRootsRepository roots)
        {
            this.beasContext = beasContext;
            this.roots = roots;
        }

        /// <summary>Everything found for the item, resolved and placed.</summary>
        internal sealed record Staged(
            IReadOnlyList<StagedDocument> Documents,
            IReadOnlyList<(int Number, string Path)> Pictures,
            int LastLineId,
            int LastSortId)
        {
            /// <summary>
            /// Shared empty result, returned when there is nothing to attach.
            /// </summary>
            internal static readonly Staged None = new Staged(
                global::System.Array.Empty<StagedDocument>(),
                global::System.Array.Empty<(int, string)>(),
                0, 0);

            /// <summary>
            /// A result with no documents and no pictures makes AttachAsync return without reading
            /// any counter.
            /// </summary>
            internal bool IsEmpty => Documents.Count == 0 && Pictures.Count == 0;
        }

        internal sealed record StagedDocument(
            QcInspectionPlanAttachmentDB Document,
            StagedCopy? Copy);

        internal sealed record StagedCopy(string TemporaryPath, string Folder, string OriginalName);

        /// <summary>
        /// Everything that applies to the item and its rule and is released. The item alone is not
        /// enough: a document limited to one customer or rule must not land on a card made under
        /// another.
        /// </summary>
        internal IQueryable<QcInspectionPlanAttachmentDB> ReleasedDocuments(
            string planItemCode, string orderCardCode, string orderRule, DateTime now)
        {
            string planCode = planItemCode.Trim();

            return beasContext.QcInspectionPlanAttachments.AsNoTracking()
                .Where(a =>
                    a.ItemCode.Trim() == planCode
                    && a.CustomerId.Trim() == ""
                    && (a.QcReleased ?? 0) == 1
                    && (a.FromDate == null || a.FromDate <= now)
                    && (a.ToDate == null || a.ToDate >= now)
                    && ((a.CardCode ?? "").Trim() == "" || (a.CardCode ?? "").Trim().ToLower() == orderCardCode)
                    && ((a.RuleId ?? "").Trim() == "" || (a.RuleId ?? "").Trim().ToLower() == orderRule))
                .OrderBy(a => a.SortId)
                .ThenBy(a => a.PositionId)
                .ThenBy(a => a.LineId);
        }

        /// <summary>
        /// Resolves every document's copy and every picture's path before anything is written.
        /// </summary>
        internal async Task<Staged> StageAsync(QcInspectionPlanDB plan, string orderCardCode, string orderRule)
        {
            List<QcInspectionPlanAttachmentDB> documents = await ReleasedDocuments(
                    plan.ItemCode, orderCardCode, orderRule, DateTime.Now)
                .ToListAsync();

            List<(int Number, string Name)> pictureNames = PicturesOf(plan);
            // With nothing to attach, the roots are never looked up and no file is touched.
            if (documents.Count == 0 && pictureNames.Count == 0)
            {
                return Staged.None;
            }

            var staged = new List<StagedDocument>(documents.Count);
            foreach (QcInspectionPlanAttachmentDB document in documents)
            {
                // A document that is not a copy never touches the disk. A copy whose staging fails
                // gets a null Copy and is dropped later in CopyOfAsync.
                StagedCopy? copy = document.CopyFile == 1
                    ? await StageCopyAsync(document.FileName)
                    : null;

                staged.Add(new StagedDocument(document, copy));
            }

            var pictures = new List<(int Number, string Path)>(pictureNames.Count);
            foreach ((int number, string name) in pictureNames)
            {
                string? path = await PicturePathAsync(name);
                if (path != null)
                {
                    pictures.Add((number, path));
                }
            }

            (int lineId, int sortId) = LastNumbers(documents);
            return new Staged(staged, pictures, lineId, sortId);
        }

        /// <summary>
        /// Builds the rows and places every copy into its destination.
        /// </summary>
        /// <remarks>
        /// The unique id is <c>qs_uniqueid</c> and the copy counter is <c>qsdoctreecount</c>; every
        /// control card draws on the same two, so a number taken here is never taken by another.
        /// </remarks>
        internal async Task<List<QcOrderAttachmentDB>> AttachAsync(
            QcOrderDB order, Staged staged, BeasSetupCounters counters)
        {
            if (staged.IsEmpty)
            {
                return new List<QcOrderAttachmentDB>();
            }

            var uniqueIdCounter = await counters.GetOrCreateAsync(UniqueIdCounterVariable);
            // New unique ids continue from the stored counter value. A document with ConfirmType 2
            // and every picture each take the next one, and all other documents keep the plan's
            // UniqueId.
            int nextUniqueId = BeasSetupCounters.Parse(uniqueIdCounter.Value) + 1;

            var attachments = new List<QcOrderAttachmentDB>();

            foreach (StagedDocument staged2 in staged.Documents)
            {
                int? uniqueId = staged2.Document.ConfirmType == ConfirmOncePerOrder
                    ? nextUniqueId++
                    : staged2.Document.UniqueId;

                QcOrderAttachmentDB? copy = await CopyOfAsync(staged2, order, uniqueId, counters);
                if (copy != null)
                {
                    attachments.Add(copy);
                }
            }

            // Pictures are numbered after the documents. If the documents' highest LineId is 4,
            // the pictures get 5, 6 and so on. With no documents the start is 1, so the first
            // picture gets 2.
            int lineId = staged.LastLineId;
            int sortId = staged.LastSortId;
            foreach ((int number, string path) in staged.Pictures)
            {
                lineId++;
                sortId++;
                attachments.Add(PictureOf(order, number, path, lineId, sortId, nextUniqueId++));
            }

            // The counter is written back once, after all rows have taken their numbers. Nothing
            // is saved here; the caller's save persists it.
            uniqueIdCounter.Value = nextUniqueId.ToString();

            return attachments;
        }

        /// <summary>
        /// Removes every copy and temporary file written so far, for a card that was never saved.
        /// A counter number already taken is not given back.
        /// </summary>
        internal void DeleteCopies()
        {
            foreach (string path in filesOnDisk)
            {
                DeleteQuietly(path);
            }
            filesOnDisk.Clear();
        }

        /// <summary>
        /// DefaultIfEmpty keeps Max from throwing on an empty list, and a null SortId counts as 0.
        /// </summary>
        private static (int LineId, int SortId) LastNumbers(List<QcInspectionPlanAttachmentDB> documents)
        {
            // Pictures continue from the last numbers the documents used, never below 1.
            return (
                Math.Max(1, documents.Select(d => d.LineId).DefaultIfEmpty(0).Max()),
                Math.Max(1, documents.Select(d => d.SortId ?? 0).DefaultIfEmpty(0).Max()));
        }

        private static List<(int Number, string Name)> PicturesOf(QcInspectionPlanDB plan)
        {
            var pictures = new List<(int Number, string Name)>();
            string?[] names = { plan.Image1, plan.Image2, plan.Image3 };

            // A picture keeps the number of its slot, so a plan with only Image3 set gives
            // "Picture 3".
            for (int i = 0; i < names.Length; i++)
            {
                string name = (names[i] ?? "").Trim();
                if (name != "")
                {
                    pictures.Add((i + 1, name));
                }
            }

            return pictures;
        }

        private async Task<QcOrderAttachmentDB?> CopyOfAsync(
            StagedDocument staged, QcOrderDB order, int? uniqueId, BeasSetupCounters counters)
        {
            QcInspectionPlanAttachmentDB document = staged.Document;

            // A document that is not copied keeps the plan's own file name as its path.
            if (document.CopyFile != 1)
            {
                return CopyOf(document, order, document.FileName, uniqueId);
            }

            if (staged.Copy == null)
            {
                return null;
            }

            string? fileName = await PlaceCopyAsync(staged.Copy, counters);
            return fileName == null ? null : CopyOf(document, order, fileName, uniqueId);
        }

        private static QcOrderAttachmentDB CopyOf(
            QcInspectionPlanAttachmentDB document, QcOrderDB order, string fileName, int? uniqueId)
        {
            return new QcOrderAttachmentDB
            {
                ChargeId = order.ChargeId,
                DocumentNumber = order.DocumentNumber,
                NodeId = order.NodeId,
                QcOrder = order,

                PositionId = document.PositionId,
                LineId = document.LineId,
                DocEntry = order.DocEntry,

                SortId = document.SortId,
                BitmapName = document.BitmapName,
                ColorId = document.ColorId,
                Typ = document.Typ,
                Category = document.Category,
                Description = document.Description,
                FileName = fileName,
                RichText = document.RichText,
                QcPlanVersion = document.QcPlanVersion,

                ConfirmType = document.ConfirmType,
                CopyFile = document.CopyFile,
                UniqueId = uniqueId,
                OriginalUniqueId = document.OriginalUniqueId,

                CreatedTimestamp = document.CreatedTimestamp,
                CreatedUser = document.CreatedUser,
                ModifiedTimestamp = document.ModifiedTimestamp,
                ModifiedUser = document.ModifiedUser
            };
        }

        private static QcOrderAttachmentDB PictureOf(
            QcOrderDB order, int number, string path, int lineId, int sortId, int uniqueId)
        {
            return new QcOrderAttachmentDB
            {
                ChargeId = order.ChargeId,
                DocumentNumber = order.DocumentNumber,
                NodeId = order.NodeId,
                QcOrder = order,

                PositionId = 0,
                LineId = lineId,
                DocEntry = order.DocEntry,

                SortId = sortId,
                BitmapName = "bmp\\document-image.png",
                Typ = FileType,
                Description = PictureDescription + " " + number,
                FileName = path,

                ConfirmType = 0,
                CopyFile = 0,
                UniqueId = uniqueId,
                OriginalUniqueId = uniqueId
            };
        }

        /// <summary>
        /// The path a picture points at, or <see langword="null"/> when the name is not a bare
        /// file name. Without a pictures root, or where the full path would not fit the column,
        /// the bare name is kept.
        /// </summary>
        private async Task<string?> PicturePathAsync(string pictureName)
        {
            if (!QcPictureName.IsBareFileName(pictureName))
            {
                // A path or a URL is left out rather than stored in the form it arrived in.
                return null;
            }

            // The root is looked up once per instance. An empty string means no root and is cached
            // too, so a failed lookup is not repeated.
            picturesRoot ??= await RootOrEmptyAsync(roots.GetPicturesRootAsync);

            string resolved = picturesRoot == "" ? pictureName : Path.Combine(picturesRoot, pictureName);

            // If the combined path is longer than the column, the bare name is stored instead.
            return resolved.Length <= FileNameColumnLength ? resolved : pictureName;
        }

        private async Task<StagedCopy?> StageCopyAsync(string? sourcePath)
        {
            // Without a copies root, no document that needs a copy can be carried over.
            copiesRoot ??= await RootOrEmptyAsync(roots.GetQcCopiesRootAsync);

            if (copiesRoot == "")
            {
                return null;
            }

            // Only a file that is really where the plan says it is can be copied; a missing file
            // means the original is simply not copied.
            if (string.IsNullOrWhiteSpace(sourcePath)
                || !Path.IsPathFullyQualified(sourcePath)
                || !File.Exists(sourcePath))
            {
                return null;
            }

            string originalName = OriginalName(sourcePath);

            // Six digits are fixed, so a name that cannot hold them cannot be represented at all.
            if (Path.Combine(copiesRoot, NumberedName(originalName, 0)).Length > FileNameColumnLength)
            {
                return null;
            }

            // Copied under a temporary name into the copies root; it gets its numbered name when placed.
            string temporary = Path.Combine(copiesRoot, "~qc-" + Guid.NewGuid().ToString("N") + ".tmp");

            try
            {
                Directory.CreateDirectory(copiesRoot);
                File.Copy(sourcePath, temporary);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // A partly written temporary file is removed before giving up, and it is never
                // tracked.
                DeleteQuietly(temporary);
                return null;
            }

            // The file is tracked from this point, so DeleteCopies can remove it if the card is
            // never saved.
            filesOnDisk.Add(temporary);
            return new StagedCopy(temporary, copiesRoot, originalName);
        }

        private async Task<string?> PlaceCopyAsync(StagedCopy copy, BeasSetupCounters counters)
        {
            // The counter keeps a filed copy from colliding with another card's; a number whose
            // file is already on disk is skipped.
            var counter = await counters.GetOrCreateAsync(CopyCounterVariable);
            int count = BeasSetupCounters.Parse(counter.Value);

            string destination;
            // A number whose file already exists is skipped, so two cards never share a copy even
            // where the counter and the folder disagree.
            do
            {
                count++;
                destination = Path.Combine(copy.Folder, NumberedName(copy.OriginalName, count));
            }
            while (File.Exists(destination));

            // The counter moves forward before the move is tried, so a failed move still uses up
            // its number.
            counter.Value = count.ToString();

            try
            {
                File.Move(copy.TemporaryPath, destination);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                DeleteQuietly(copy.TemporaryPath);
                filesOnDisk.Remove(copy.TemporaryPath);
                return null;
            }

            // The tracked path moves from the temporary file to the placed file, so DeleteCopies
            // removes whatever is on disk at that moment.
            filesOnDisk.Remove(copy.TemporaryPath);
            filesOnDisk.Add(destination);

            return destination;
        }

        private static string OriginalName(string sourcePath)
            => sourcePath[(sourcePath.LastIndexOfAny(new[] { '\\', '/' }) + 1)..];

        private static string NumberedName(string originalName, int count)
        {
            // Only the last six digits are kept, so every numbered name has the same length: count
            // 42 gives "000042" and count 1234567 gives "234567".
            string digits = count.ToString().PadLeft(6, '0');
            string tail = digits[^6..];
            return FileNameSanitizer.BaseName(originalName) + tail + FileNameSanitizer.Extension(originalName);
        }

        /// <summary>
        /// Used for cleanup only, where a file that cannot be deleted must not stop the remaining
        /// work.
        /// </summary>
        private static void DeleteQuietly(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
        }

        private static async Task<string> RootOrEmptyAsync(Func<Task<string>> root)
        {
            try
            {
                return await root();
            }
            catch (ValidationException)
            {
                return "";
            }
        }
    }
}
