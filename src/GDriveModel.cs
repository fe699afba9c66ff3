/*
 * Holds per-account Google Drive state. GDriveModel maps a key, which the folder browser looks up
 * by CNW folder path, to a GDrive holding a Drive service, an OAuth credential, About details, and
 * two dictionaries of g2sData entries pairing a description with a Drive file.
 */
using System.Collections.Generic;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Auth.OAuth2;

namespace g2sSysTrayApp
{
    public class GDriveModel
    {
        public Dictionary<string, GDrive> gDriveObject;

        public struct g2sData
        {
            public string description;
            public File file;
        }

        public GDriveModel()
        {
            gDriveObject = new Dictionary<string, GDrive>();
        }
    }

    public class GDrive
    {
        public DriveService service;
        public UserCredential credential;
        public About userDetails;
        public Dictionary<string, GDriveModel.g2sData> googleDriveCNW = new Dictionary<string, GDriveModel.g2sData>();
        public Dictionary<string, GDriveModel.g2sData> tmpGoogleDriveCNW = new Dictionary<string, GDriveModel.g2sData>();
    }
}
