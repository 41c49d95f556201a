using Android.Content;
using System;
using XLib;
using XLib.Native;
using XLib.Native.OSAndroid;

namespace XLibAndroid.Native
{
    public class AndroidFileSystem : NativeFileSystem
    {
        Context _context;

        //---------------

        private string _publicAppStoragePath;

        //---------------

        public AndroidFileSystem(Context context)
        {
            _context = context;
        }

        //--------------

        public override string PrivateAppStoragePath => _context.FilesDir.Path;

        //--------------

        public override string PublicAppStoragePath
        {
            get
            {
                // Computed on first read and cached, so storage mounted or removed later is not
                // reflected.
                if(_publicAppStoragePath == null)
                {
                    try
                    {
                        // try to asign the SD storage if available

                        Java.IO.File[] externalAppDirs = 
                                        _context.GetExternalFilesDirs(null); /* NOTE: sometimes this returns only the
                                                                           * Android internal storage, in that case
                                                                           * we fall back to the default external dir
                                                                           */ 

                        if(externalAppDirs != null)
                        {
                            // The first directory whose volume segment looks like a
                            // removable-volume id wins. A null entry in the array throws here, and
                            // the catch leads to the fallback below.
                            foreach(var dir in externalAppDirs) 
                            {
                                string path = dir.AbsolutePath; // ex: /storage/073A-1F19/Android/data/com.example.app/files

                                var parts = path.Split('/');

                                // Example: "/storage/073A-1F19/Android/..." splits to "",
                                // "storage", "073A-1F19", so parts[2] has 9 chars with '-' at
                                // index 4. "/storage/emulated/0/..." gives "emulated" (8 chars)
                                // and is skipped.
                                if(parts.Length >= 3 && parts[2].Length == 9 && parts[2][4] == '-')
                                {
                                    bool apiAtLeast21 = Utils.ApiAtLeast(AndroidVersion.Android_5_Api_21_Lollipop);

                                    _publicAppStoragePath = path;

                                    break; // we got our system + user external storage waiting for android 5+ is buggy
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        XLog.Error(e);
                    }
                    
                    // Used when no removable volume matched or the scan threw: this is the primary
                    // external files directory.
                    if(_publicAppStoragePath == null)
                    { 
                        _publicAppStoragePath = _context.GetExternalFilesDir(null).AbsolutePath;
                    }
                }

                return _publicAppStoragePath;
            }
        }

        //--------------

        public override void UpdateMediaBrowser(string filePath)
        {
            try
            {
                // on Xiaomi can make the file instantly visible in MediaBrowser:

                string[] paths = { filePath };

                // try to scan the single file
                Android.Media.MediaScannerConnection.ScanFile(Android.App.Application.Context,
                                                    paths,
                                                  null, // mime types List
                                     /*scanCompletedListener*/ null);
            }
            catch(Exception e)
            {
                XLog.Error(e);
            }
        }
    }
}
