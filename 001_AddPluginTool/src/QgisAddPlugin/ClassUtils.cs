using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography;

namespace QgisAddPlugin
{
    public class ClassUtils
    {
		/// <summary>
		/// InstallApp assigns baseFolder here, but GetQgisFldr and InstallApp each declare a local
		/// named folder, so their other uses of folder refer to those locals.
		/// </summary>
		static string folder ="c:\\";

		public static UIntPtr HKEY_LOCAL_MACHINE =(UIntPtr) 0x80000002u;

		/// <summary>
		/// Appends one line per call to a fixed log file; any write failure is swallowed, so
		/// logging cannot abort an install.
		/// </summary>
		public static void writeLog(string message) {
			try {				
				File.AppendAllText("c:\\InstallQgis.log", message
					+ "\n");	
			} catch (Exception) {
			}
		}
		/// <summary>
		/// Tries three sources in turn: registry SOFTWARE subkeys whose name contains QGIS and
		/// whose InstallPath has apps plus a Python27, 37 or 39 folder, then c:\OSGeo4W64 or
		/// c:\OSGeo4W, then Program Files folders named QGIS*; returns "" when nothing qualifies.
		/// </summary>
		public static string GetQgisFldr() {
			string folder="";
			
			writeLog("Søger QGIS folder via registry 1");
			writeLog("Søger QGIS folder via registry ");
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false);
			string k = rk.GetValue("Identifier").ToString();

			RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			hklm = hklm.OpenSubKey("SOFTWARE");
			
			// Every matching key is checked without breaking, so the last qualifying key in
			// enumeration order wins.
			foreach (String keyName in hklm.GetSubKeyNames()) {
				if (keyName.ToUpper().IndexOf("QGIS") >= 0) {
					string fldr = hklm.OpenSubKey(keyName).GetValue("InstallPath", "").ToString();
					if (Directory.Exists(fldr)) {
						if (Directory.Exists(fldr + "/apps")) {
							if (Directory.Exists(fldr + "/apps/Python27")
								 || Directory.Exists(fldr + "/apps/Python37") 
								 || Directory.Exists(fldr + "/apps/Python39")
								 ) {
								writeLog("Fandt folder registry "+fldr);
								folder=fldr;
							}
						}
					}
				}
			}
			// The OSGeo4W folders are only tried when the registry gave no candidate.
			if (folder == "") {
				writeLog("Check \\OSGeo4W ");
				//tjek om der er en QGIS folder
				if (Directory.Exists(@"c:\OSGeo4W64")) {
					folder = @"c:\OSGeo4W64";
				} else {
					if (Directory.Exists(@"c:\OSGeo4W")) {
						folder = @"c:\OSGeo4W";
					}
				}
			}
			// A registry or OSGeo4W candidate is kept only if it has qgis or qgis-ltr and Python37
			// or Python39; for example, a registry hit with only Python27 is cleared here and the
			// Program Files search runs.
			if(folder != "") {
				if (Directory.Exists(folder + "/Apps")) {
					if(Directory.Exists(folder+"/apps/qgis") || Directory.Exists(folder + "/apps/qgis-ltr")) {
						if (Directory.Exists(folder + "/apps/Python37")) {
							return folder;
						}
						if (Directory.Exists(folder + "/apps/Python39")) {
							return folder;
						}
					}
				}
				folder = "";
			}

			//search if there is any trace
			if (folder == "") {				
				try {
					// ProgramW6432 names the 64-bit Program Files even from a 32-bit process; when
					// it is unset, the process's own ProgramFiles folder is used.
					string programFiles= System.Environment.GetEnvironmentVariable("ProgramW6432");
					
					if(String.IsNullOrEmpty(programFiles)){
						programFiles= Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
					}
					writeLog("Søg QGIS via program files folders "+programFiles);
					string[] qgisFldrs = System.IO.Directory.GetDirectories( programFiles, "QGIS*.*", System.IO.SearchOption.TopDirectoryOnly);
					foreach (string fldr in qgisFldrs) {
						writeLog("Check "+ fldr);
						// A folder counts as a QGIS install only if it holds OSGeo4W.ico.
						if (File.Exists(fldr + "/OSGeo4W.ico")) {
							writeLog("Check python " + fldr);
							if (Directory.Exists(fldr + "/apps/Python37")) {
								folder = fldr;
								return folder;
							}							
							if (Directory.Exists(fldr + "/apps/Python39")) {
								folder = fldr;
								return folder;
							}
						}
					}
                    // Python27 folders are only accepted in this second pass, so a folder with
                    // Python37 or 39 is preferred over an earlier Python27-only folder.
                    if (folder == "") {
						foreach (string fldr in qgisFldrs) {
							writeLog("Check " + fldr);
							if (File.Exists(fldr + "/OSGeo4W.ico")) {								
								if (Directory.Exists(fldr + "/apps/Python27")) {
									folder = fldr;
									return folder;
								}								
							}
						}
					}
					if (folder != "") {
						writeLog("Fandt folder " + folder);
						return folder;
					}
				} catch (Exception error) {
					writeLog("Fejl: " + error.Message);
				}
			}
			return folder;
		}
		/// <summary>
		/// Resolves the QGIS folder (running discovery when destFolder is blank), picks the Python
		/// version, copies the bundled Python files over apps/PythonNN, then copies the plugin
		/// folder into the QGIS plugins directory.
		/// </summary>
		public static void InstallApp(
			string destFolder
			, string baseFolder
			, string plugin
			, string strBit
			) {
			try {
				ClassUtils.folder = baseFolder;

				string strPython = "";

				writeLog(DateTime.Now.ToString()+ " <--------------------------------------");
				writeLog("Installer plugin:"+ plugin +" ,bit:"+strBit+" ,python:"+strPython+" detination:"+destFolder);
				if (destFolder.Trim() == "") {
					destFolder=GetQgisFldr();
				}
				string folder = destFolder;
				// Later checks override earlier ones, so the highest version present wins; a
				// folder with both Python27 and Python39 gives "39".
				if (Directory.Exists(destFolder + "/apps/Python27")) {
					strPython+="27";
				}
				if (Directory.Exists(destFolder + "/apps/Python37")) {
					strPython = "37";
				}
				if (Directory.Exists(destFolder + "/apps/Python39")) {
					strPython = "39";
				}
				writeLog("Folder "+ folder);
				writeLog("Python "+ strPython);
				if(strPython ==""){
					throw new Exception("Ikke fundet QGIS eller forkert python version");
				}
				if(strBit ==""){
					throw new Exception("Mangler param: bit");
				}
				
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false);
				string k = rk.GetValue("Identifier").ToString();

				if (folder==""){
					folder=GetQgisFldr();
				}
				if (folder == "") {
					writeLog("FEJL! IKKE FUNDET QGIS INSTALLATION ");
					throw new Exception("Der er ikke installeret QGIS");
				}
				writeLog("Kopierer fra " + baseFolder + @"\files\Python" + strPython + "-win64" + " til " + folder + "\\apps\\Python" + strPython);
				// Copy mode 1 overwrites existing files in the destination Python folder with
				// those from files/PythonNN-win64.
				CopyOrDelete(
					baseFolder + "/files/Python" + strPython + "-win64",
					folder + "/apps/Python" + strPython,
					1
				);

				// When both qgis and qgis-ltr exist, the plugin goes under qgis.
				if (Directory.Exists(folder + "/apps/qgis")) {
					folder += "/apps/qgis/python/plugins/";
				} else if (Directory.Exists(folder + "/apps/qgis-ltr")) {
					folder += "/apps/qgis-ltr/python/plugins/";
				}

				// Example: plugin "Foo" with Python "39" uses files/Foo if it exists, otherwise
				// files/Foo39; a plugin name already containing "39" gets no suffix.
				string pluginFldr = baseFolder + "/files/" + plugin; 
				if (pluginFldr.IndexOf(strPython) < 0) {
					if (!Directory.Exists(pluginFldr)) {
						pluginFldr += strPython;
					}
				}
                if (!Directory.Exists(pluginFldr)) {
					throw new Exception("Filer ikke fundet " + pluginFldr);
                }
				writeLog("Kopierer fra " + pluginFldr + " til " + folder + plugin);
				CopyOrDelete( pluginFldr, folder + plugin, 1);
               
                writeLog("Installation slut\n----------");
			} catch (Exception error) {
				writeLog("FEJL " + error.ToString());
				throw new Exception(error.ToString());
			}
		}
		/// <summary>
		/// Deletes subfolders depth-first, then files, then the folder itself, returning the number
		/// of files removed; individual failures are ignored, so the folder may survive.
		/// </summary>
		public static int DeleteFiles(string to) {
			int count = 0;
			writeLog("Delete files " + to);
			// Sub directories
			string[] fileLst = Directory.GetFiles(to);
			string[] lst = Directory.GetDirectories(to);
			foreach (string fldr in lst) {
				string name = Path.GetFileName(fldr);
				count += DeleteFiles(to + "/" + name);
			}
			// Files
			for (int i=0;i<fileLst.Length; i++) {
				try {
					string name = Path.GetFileName(fileLst[i]) ;
					File.Delete(to + "/" + name) ;
					count ++;
				}catch (Exception) {
				}
			}
			// Delete folder
			try {
				System.IO.Directory.Delete(to);
			} catch (Exception) {
			}
			return count;
		}
		/// <summary>
		/// With copy 1 every file in the from tree is copied into to, overwriting; with copy 0
		/// files in to that share a relative path with files in from are deleted. The to folder is
		/// created in both modes, even when from does not exist.
		/// </summary>
		public static void CopyOrDelete(string from, string to,int copy) {
            if (!Directory.Exists(to)) {
				Directory.CreateDirectory(to);
			}
			
			if (Directory.Exists(from)) {
				string[] fileLst = Directory.GetFiles(from);
				//
				// Files
				//
				for (int i=0;i<fileLst.Length; i++) {
					try {
						string name = Path.GetFileName(fileLst[i]) ;
						if(copy == 1){
							writeLog(" - Kopier "+ from  + "/" + name + " til " + to+"/"+name);
							File.Copy(from + "/" + name, to + "/" + name,true);							
						}
						if(File.Exists(to + "/" + name) && copy == 0){							
							File.Delete(to + "/" + name) ;	
						}						
					}catch {
						throw;
					}
				}
				// Sub directories
				string[] lst = Directory.GetDirectories(from);
				foreach (string fldr in lst) {
					string name = Path.GetFileName(fldr);
					CopyOrDelete(from + "/" + name, to + "/" + name, copy);
				}
			}
		}
    }

}
