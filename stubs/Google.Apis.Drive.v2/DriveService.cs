// Stand-in for Google.Apis.Drive.v2, which no registry serves. It keeps the v2 shape of the few
// members this program calls and hands each call on to the served Google.Apis.Drive.v3: a v2 File
// (Title, ModifiedDate, ParentReference parents) is mapped to and from a v3 File (Name,
// ModifiedTime, parent ids). Queries pass through unchanged, since the predicates the program uses
// read the same in both versions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;
using V3 = Google.Apis.Drive.v3;

namespace Google.Apis.Drive.v2
{
    public class DriveService
    {
        internal const string FileFields = "id, name, mimeType, parents, modifiedTime";

        public DriveService(BaseClientService.Initializer initializer)
        {
            var service = new V3.DriveService(initializer);
            Files = new FilesResource(service);
            About = new AboutResource(service);
        }

        public FilesResource Files { get; private set; }
        public AboutResource About { get; private set; }

        public static class Scope
        {
            public static readonly string Drive = V3.DriveService.Scope.Drive;
        }
    }

    public class FilesResource
    {
        private readonly V3.DriveService service;

        internal FilesResource(V3.DriveService service)
        {
            this.service = service;
        }

        public InsertRequest Insert(File body)
        {
            var request = service.Files.Create(Convert.ToV3(body, true));
            request.Fields = DriveService.FileFields;
            return new InsertRequest(request);
        }

        public MediaUpload Insert(File body, Stream stream, string contentType)
        {
            var upload = service.Files.Create(Convert.ToV3(body, true), stream, contentType);
            upload.Fields = DriveService.FileFields;
            return new MediaUpload(upload);
        }

        /// <summary>Parents are not moved by an update, as v3 takes them only through its own parameters.</summary>
        public MediaUpload Update(File body, string fileId, Stream stream, string contentType)
        {
            var upload = service.Files.Update(Convert.ToV3(body, false), fileId, stream, contentType);
            upload.Fields = DriveService.FileFields;
            return new MediaUpload(upload);
        }

        public ListRequest List()
        {
            return new ListRequest(service);
        }

        public GetRequest Get(string fileId)
        {
            return new GetRequest(service.Files.Get(fileId));
        }

        public DeleteRequest Delete(string fileId)
        {
            return new DeleteRequest(service.Files.Delete(fileId));
        }

        public class InsertRequest
        {
            private readonly V3.FilesResource.CreateRequest request;
            internal InsertRequest(V3.FilesResource.CreateRequest request) { this.request = request; }

            public File Execute()
            {
                return Convert.FromV3(request.Execute());
            }
        }

        /// <summary>An insert or update with content: both are a v3 resumable upload.</summary>
        public class MediaUpload
        {
            private readonly ResumableUpload<V3.Data.File, V3.Data.File> upload;
            internal MediaUpload(ResumableUpload<V3.Data.File, V3.Data.File> upload) { this.upload = upload; }

            public IUploadProgress Upload()
            {
                return upload.Upload();
            }
        }

        public class ListRequest
        {
            private readonly V3.DriveService service;
            internal ListRequest(V3.DriveService service) { this.service = service; }

            public string Q { get; set; }

            /// <summary>Reads every page, so Items holds all the files the query matches.</summary>
            public FileList Execute()
            {
                var items = new List<File>();
                string pageToken = null;
                // Unlike the published v2 library, where Execute returns one page and leaves
                // NextPageToken to the caller, this loops until v3 gives no further token.
                do
                {
                    var request = service.Files.List();
                    request.Q = Q;
                    request.PageSize = 1000;
                    request.PageToken = pageToken;
                    request.Fields = "nextPageToken, files(" + DriveService.FileFields + ")";
                    var page = request.Execute();
                    if (page.Files != null)
                        items.AddRange(page.Files.Select(Convert.FromV3));
                    pageToken = page.NextPageToken;
                } while (pageToken != null);
                return new FileList { Items = items };
            }
        }

        public class GetRequest
        {
            private readonly V3.FilesResource.GetRequest request;
            internal GetRequest(V3.FilesResource.GetRequest request) { this.request = request; }

            /// <summary>Throws when the download fails, as the v3 request only reports it.</summary>
            public void Download(Stream stream)
            {
                var progress = request.DownloadWithStatus(stream);
                if (progress.Exception != null)
                    throw progress.Exception;
            }
        }

        public class DeleteRequest
        {
            private readonly V3.FilesResource.DeleteRequest request;
            internal DeleteRequest(V3.FilesResource.DeleteRequest request) { this.request = request; }

            public string Execute()
            {
                return request.Execute();
            }
        }
    }

    public class AboutResource
    {
        private readonly V3.DriveService service;
        internal AboutResource(V3.DriveService service) { this.service = service; }

        public GetRequest Get()
        {
            return new GetRequest(service);
        }

        public class GetRequest
        {
            private readonly V3.DriveService service;
            internal GetRequest(V3.DriveService service) { this.service = service; }

            public About Execute()
            {
                var request = service.About.Get();
                request.Fields = "user";
                var about = request.Execute();
                // Only the user's display name is filled; the published v2 About also carries
                // quota, user and other account fields.
                return new About { Name = about.User == null ? null : about.User.DisplayName };
            }
        }
    }

    internal static class Convert
    {
        internal static V3.Data.File ToV3(File file, bool withParents)
        {
            var v3 = new V3.Data.File { Name = file.Title, MimeType = file.MimeType };
            if (file.ModifiedDate.HasValue)
                v3.ModifiedTimeDateTimeOffset = new DateTimeOffset(file.ModifiedDate.Value);
            if (withParents && file.Parents != null)
                v3.Parents = file.Parents.Select(p => p.Id).ToList();
            return v3;
        }

        internal static File FromV3(V3.Data.File v3)
        {
            return new File
            {
                Id = v3.Id,
                Title = v3.Name,
                MimeType = v3.MimeType,
                Parents = v3.Parents == null ? new List<ParentReference>() : v3.Parents.Select(id => new ParentReference { Id = id }).ToList(),
                ModifiedDate = v3.ModifiedTimeDateTimeOffset.HasValue ? v3.ModifiedTimeDateTimeOffset.Value.LocalDateTime : (DateTime?)null
            };
        }
    }
}

namespace Google.Apis.Drive.v2.Data
{
    public class File
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string MimeType { get; set; }
        public IList<ParentReference> Parents { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class ParentReference
    {
        public string Id { get; set; }
    }

    public class FileList
    {
        public IList<File> Items { get; set; }
    }

    public class About
    {
        public string Name { get; set; }
    }
}
