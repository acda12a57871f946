/*
 * Scans fixed folders under Assets/Resources/GUI for prefabs, records which UI component type each
 * prefab carries, and maps that type name to the prefab's Resources-relative path so callers can
 * get a path or load the asset by type. Refresh first creates the expected folder tree, then
 * rebuilds four GUIResourceData tables (menus, windows, HUDs, screens) from three subfolders each.
 * Each table is matched by the full type name. The URL and Load methods only read those tables, so
 * they reflect the state of the last Refresh. GetAtlas and GetAtlasList work directly against a
 * separate atlas folder.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;

/// <summary>
/// Loads specific directories of User Interface and registers them so that they can be easily loaded
/// from anywhere and prevents resource conflicts with small naming errors (fully qualified paths).
/// </summary>
public class GUIResources : MonoBehaviour
{
    /// <summary>
    /// Holds one category's lookup table as three arrays of (type name, path) rows. Each array is
    /// filled from one of the three subfolders.
    /// </summary>
    [System.Serializable]
    public class GUIResourceData
    {
        /// <summary>
        /// Each row's val1 is a concrete type name as produced by Type.ToString, and val2 is the
        /// Resources-relative path. The arrays start empty so a lookup that runs before Refresh
        /// finds nothing instead of failing.
        /// </summary>
        public RowSS[] defaultArray = new RowSS[0];
        public RowSS[] desktopArray = new RowSS[0];
        public RowSS[] mobileArray = new RowSS[0];

        public GUIResourceData(RowSS[] defaultPathArray, RowSS[] desktopPathArray, RowSS[] mobilePathArray)
        {
            defaultArray = defaultPathArray;
            desktopArray = desktopPathArray;
            mobileArray = mobilePathArray;
        }

        /// <summary>
        /// Searches desktopArray before defaultArray, so a desktop entry for the same type
        /// overrides the default one. The first matching row wins, and string.Empty means no match.
        /// </summary>
        public string GetPath<T>() where T : UI_Element
        {
            string type = typeof(T).ToString();
            foreach (RowSS iter in desktopArray)
            {
                if (iter.val1 == type)
                    return iter.val2;
            }
            foreach (RowSS iter in defaultArray)
            {
                if (iter.val1 == type)
                    return iter.val2;
            }
            return string.Empty;
        }

        /// <summary>
        /// Rejects any type that is neither UI_Element nor derived from it, then does the same
        /// desktop-then-default search as the generic overload.
        /// </summary>
        public string GetPath(Type type)
        {
            if (type != typeof(UI_Element) && !type.IsSubclassOf(typeof(UI_Element)))
                return string.Empty;
            string ftype = type.ToString();
            foreach(RowSS iter in desktopArray)
            {
                if (iter.val1 == ftype) 
                    return iter.val2;
            }
            foreach(RowSS iter in defaultArray)
            {
                if (iter.val1 == ftype) 
                    return iter.val2;
            }
            return string.Empty;
        }

        /// <summary>
        /// Skips any type check, so the string must equal the full name as Type.ToString produces
        /// it (namespace included). A short class name will not match.
        /// </summary>
        public string GetPath(string type)
        {
            foreach(RowSS iter in desktopArray)
            {
                if (iter.val1 == type) 
                    return iter.val2;
            }
            foreach(RowSS iter in defaultArray)
            {
                if (iter.val1 == type) 
                    return iter.val2;
            }
            return string.Empty;
        }
    }
    
    /// <summary>
    /// Unity resource paths use '/', which is why MakePath and GetAllFromPath fold backslashes into
    /// this separator.
    /// </summary>
    const char DIRECTORYSEPARATOR = '/';
    
    const string GUIROOT = "GUI";
    const string WDIR    = "Windows";
    const string MDIR    = "Menus";
    const string HDIR    = "HUDs";
    const string SCRDIR  = "Screens";
    const string DEFDIR  = "Default";
    const string DESDIR  = "Desktop";
    const string MOBDIR  = "Mobile";
    const string ATLASDIR = "Atlases";

    /// <summary>
    /// Resources.Load takes paths relative to this folder, so GetAllFromPath strips everything up
    /// to and including it.
    /// </summary>
    const string RESROOT = "Resources";

    /// <summary>
    /// These fields are rebuilt whole by Refresh, and every URL and Load method reads them.
    /// </summary>
    public GUIResourceData windows;
    public GUIResourceData menus;
    public GUIResourceData huds;
    public GUIResourceData screens;

	/// <summary>
	/// Returns one row per prefab in folderPath whose root object has a T component. A missing
	/// folder yields an empty array rather than an exception.
	/// </summary>
	private RowSS[] GetAllFromPath<T>(string folderPath) where T:UI_Element
    {
		List<RowSS> rows = new List<RowSS>();
		
        if (!Directory.Exists(folderPath))
            return new RowSS[0];

        DirectoryInfo di = new DirectoryInfo(folderPath);

        // GetFiles is not recursive, so prefabs in nested subfolders are not registered.
        FileInfo[] files = di.GetFiles();

        foreach (FileInfo iFile in files)
        {
            if (!iFile.Name.EndsWith(".prefab"))
                continue;
            // Convert to Unity form.
            string relativePath;
            relativePath = iFile.FullName;
            relativePath = relativePath.Replace(".prefab", string.Empty);
            relativePath = relativePath.Replace('\\', '/');

            // Example on Windows: "C:\proj\Assets\Resources\GUI\Menus\Default\Main.prefab" loses
            // ".prefab", becomes "C:/proj/Assets/Resources/GUI/Menus/Default/Main", and the prefix
            // strip leaves "GUI/Menus/Default/Main". That result is the form Resources.Load
            // expects.
            relativePath = relativePath.Replace(MakePath(new string[]{ Application.dataPath, RESROOT}) + DIRECTORYSEPARATOR, string.Empty);

            // Load the file.
            GameObject prefab = Resources.Load(relativePath) as GameObject;
            if (prefab == null)
                continue;
            // GetComponent<T> also finds subclasses of T. The row is keyed by the component's
            // runtime type, so a prefab carrying a subclass registers under the subclass name, not
            // under T.
            T elem = prefab.GetComponent<T>();
            if (elem != null)
                rows.Add(new RowSS(elem.GetType().ToString(), relativePath));
        }

		return rows.ToArray();
    }
	
	/// <summary>
	/// Joins the parts with '/' and folds doubled or mixed separators into one '/'. It then trims
	/// one leading and one trailing '/'. Example: {"C:/proj/Assets", "Resources"} gives
	/// "/C:/proj/Assets/Resources", which becomes "C:/proj/Assets/Resources". At least one
	/// non-empty part is required, because the trims index into the string.
	/// </summary>
	private static string MakePath(string[] orderedParts)
	{
		string finalPath = string.Empty;
		foreach(string iter in orderedParts)
		{
			finalPath += DIRECTORYSEPARATOR + iter;
		}

        // Each while loop repeats its replace until no pair remains, so runs such as "///"
        // collapse fully rather than halving once.
        while (finalPath.IndexOf(DIRECTORYSEPARATOR + DIRECTORYSEPARATOR.ToString()) >= 0)
            finalPath = finalPath.Replace(DIRECTORYSEPARATOR + DIRECTORYSEPARATOR.ToString(), string.Empty + DIRECTORYSEPARATOR);
        while (finalPath.IndexOf("\\\\") >= 0)
            finalPath = finalPath.Replace("\\\\", string.Empty + DIRECTORYSEPARATOR);
        while (finalPath.IndexOf("\\" + DIRECTORYSEPARATOR.ToString()) >= 0)
            finalPath = finalPath.Replace("\\" + DIRECTORYSEPARATOR.ToString(), string.Empty + DIRECTORYSEPARATOR);
        while (finalPath.IndexOf(DIRECTORYSEPARATOR + "\\") >= 0)
            finalPath = finalPath.Replace(DIRECTORYSEPARATOR + "\\", string.Empty + DIRECTORYSEPARATOR);
        // Only a single separator is removed at each end.
        if (finalPath[finalPath.Length - 1] == DIRECTORYSEPARATOR)
            finalPath = finalPath.Substring(0, finalPath.Length - 1);
        if (finalPath[0] == DIRECTORYSEPARATOR)
            finalPath = finalPath.Substring(1, finalPath.Length - 1);

		return finalPath;
    }

    /// <summary>
    /// Creates all twelve category/variant folders (4 categories × Default, Desktop, Mobile).
    /// Directory.CreateDirectory does nothing for folders that already exist.
    /// </summary>
    private void CheckDirectories()
    {
        string GUIRoot = MakePath(new string[] { Application.dataPath, RESROOT, GUIROOT });
        string[] dir1 = { WDIR, MDIR, HDIR, SCRDIR };
        string[] dir2 = { DEFDIR, DESDIR, MOBDIR };
        foreach (string iter1 in dir1)
        {
            foreach (string iter2 in dir2)
            {
                string path = MakePath(new string[] { GUIRoot, iter1, iter2});
                Directory.CreateDirectory(path);
            }
        }

    }

	/// <summary>
	/// Call this before any lookup, and again after prefabs are added or moved. Each category table
	/// is built from its Default, Desktop and Mobile folders, in that order of constructor
	/// arguments.
	/// </summary>
	public void Refresh()
    {
        CheckDirectories();

        menus   = new GUIResourceData(this.GetAllFromPath<UI_Menu>(  MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, MDIR, DEFDIR})), this.GetAllFromPath<UI_Menu>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, MDIR, DESDIR})), this.GetAllFromPath<UI_Menu>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, MDIR, MOBDIR})));
        windows = new GUIResourceData(this.GetAllFromPath<UI_Window>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, WDIR, DEFDIR})), this.GetAllFromPath<UI_Window>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, WDIR, DESDIR})), this.GetAllFromPath<UI_Window>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, WDIR, MOBDIR})));
        huds    = new GUIResourceData(this.GetAllFromPath<UI_HUD>(   MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, HDIR, DEFDIR})), this.GetAllFromPath<UI_HUD>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, HDIR, DESDIR})), this.GetAllFromPath<UI_HUD>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, HDIR, MOBDIR})));
        screens = new GUIResourceData(this.GetAllFromPath<UI_Screen>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, SCRDIR, DEFDIR})), this.GetAllFromPath<UI_Screen>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, SCRDIR, DESDIR})), this.GetAllFromPath<UI_Screen>(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, SCRDIR, MOBDIR})));
    }
    
    public string GetMenuURL<T>() where T : UI_Menu
    {
        return menus.GetPath<T>();
    }
    /// <summary>
    /// The extra check limits this overload to the menu hierarchy. Without it, any UI_Element type
    /// would pass GetPath's own check and could match a row in the menus table.
    /// </summary>
    public string GetMenuURL(Type type)
    {
        if (type != typeof(UI_Menu) && !type.IsSubclassOf(typeof(UI_Menu)))
            return string.Empty;

        return menus.GetPath(type);
    }
    /// <summary>
    /// No category check is done here; the string is matched against the menus table as-is.
    /// </summary>
    public string GetMenuURL(string type)
    {
        return menus.GetPath(type);
    }

    public string GetWindowURL<T>() where T : UI_Window
    {
        return windows.GetPath<T>();
    }
    public string GetWindowURL(Type type)
    {
        if (type != typeof(UI_Window) && !type.IsSubclassOf(typeof(UI_Window)))
            return string.Empty;

        return windows.GetPath(type);
    }
    public string GetWindowURL(string type)
    {
        return windows.GetPath(type);
    }

    public string GetHudURL<T>() where T : UI_HUD
    {
        return huds.GetPath<T>();
    }
    public string GetHudURL(Type type)
    {
        if (type != typeof(UI_HUD) && !type.IsSubclassOf(typeof(UI_HUD)))
            return string.Empty;

        return huds.GetPath(type);
    }
    public string GetHudURL(string type)
    {
        return huds.GetPath(type);
    }

    public string GetScreenURL<T>() where T : UI_Screen
    {
        return screens.GetPath<T>();
    }
    public string GetScreenURL(Type type)
    {
        if (type != typeof(UI_Screen) && !type.IsSubclassOf(typeof(UI_Screen)))
            return string.Empty;

        return screens.GetPath(type);
    }
    public string GetScreenURL(string type)
    {
        return screens.GetPath(type);
    }

    /// <summary>
    /// Looks up the path and loads it through Resources.Load. When the type has no entry,
    /// string.Empty is passed as the path. The result is the prefab asset, not an instance.
    /// </summary>
    public UnityEngine.Object LoadMenu<T>() where T:UI_Menu
    {
        string url = menus.GetPath<T>();
        return Resources.Load(url);
    }
    /// <summary>
    /// A type outside the menu hierarchy returns null before any lookup or load happens.
    /// </summary>
    public UnityEngine.Object LoadMenu(Type type)
    {
        if (type != typeof(UI_Menu) && !type.IsSubclassOf(typeof(UI_Menu)))
            return null;
        string url = menus.GetPath(type);
        return Resources.Load(url);
    }
    public UnityEngine.Object LoadMenu(string type)
    {
        string url = menus.GetPath(type);
        return Resources.Load(url);
    }

    public UnityEngine.Object LoadWindow<T>() where T:UI_Window
    {
        string url = windows.GetPath<T>();
        return Resources.Load(url);
    }
    public UnityEngine.Object LoadWindow(Type type)
    {
        if (type != typeof(UI_Window) && !type.IsSubclassOf(typeof(UI_Window)))
            return null;
        string url = windows.GetPath(type);
        return Resources.Load(url);
    }
    public UnityEngine.Object LoadWindow(string type)
    {
        string url = windows.GetPath(type);
        return Resources.Load(url);
    }

    public UnityEngine.Object LoadHUD<T>() where T:UI_HUD
    {
        string url = huds.GetPath<T>();
        return Resources.Load(url);
    }
    public UnityEngine.Object LoadHUD(Type type)
    {
        if (type != typeof(UI_HUD) && !type.IsSubclassOf(typeof(UI_HUD)))
            return null;
        string url = huds.GetPath(type);
        return Resources.Load(url);
    }
    public UnityEngine.Object LoadHUD(string type)
    {
        string url = huds.GetPath(type);
        return Resources.Load(url);
    }

    public UnityEngine.Object LoadScreen<T>() where T:UI_Screen
    {
        string url = screens.GetPath<T>();
        return Resources.Load(url);
    }
    public UnityEngine.Object LoadScreen(Type type)
    {
        if (type != typeof(UI_Screen) && !type.IsSubclassOf(typeof(UI_Screen)))
            return null;
        string url = screens.GetPath(type);
        return Resources.Load(url);
    }
    public UnityEngine.Object LoadScreen(string type)
    {
        string url = screens.GetPath(type);
        return Resources.Load(url);
    }
	
    /// <summary>
    /// The atlas path is built relative to Resources, giving "GUI/Atlases/&lt;atlasName&gt;". Null
    /// or empty names return null without calling Resources.Load. A loaded asset that is not a
    /// UIAtlas also ends as null through the as cast.
    /// </summary>
    public static UIAtlas GetAtlas(string atlasName)
    {
        if (string.IsNullOrEmpty(atlasName))
            return null;
        return Resources.Load(MakePath(new string[]{GUIROOT, ATLASDIR, atlasName}), typeof(UIAtlas)) as UIAtlas;
    }
    public static string[] GetAtlasList()
    {
        // CheckDirectories does not create the Atlases folder, so Directory.GetFiles throws if it
        // is absent. The returned names have their extension removed and can be passed straight to
        // GetAtlas.
        string[] files = Directory.GetFiles(MakePath(new string[]{ Application.dataPath, RESROOT, GUIROOT, ATLASDIR}), "*.prefab");
        for (int i = 0; i < files.Length; i++)
        {
            files[i] = Path.GetFileNameWithoutExtension(files[i]);
        }
        return files;
    }
}
