/*
 * Turns group-name strings into a tree of named nodes under a root called "document". Each name
 * becomes a slash path: double underscores become slashes, and trailing underscores and spaces are
 * trimmed. The path is then split and merged node by node, so shared prefixes share nodes.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class StringTree
{

	public TreeElement xml;
	
	public StringTree(string[] paths)
	{		
		List<string> _paths=new List<string>();
		foreach(string str in paths)
		{
			_paths.Add(groupNameToPath(str));
		}
		
		xml=new TreeElement("document");
		
		foreach(string path in _paths)
		{
			string[] localPath=path.Split(new char[]{'/'});
			TreeElement current=xml;
			foreach(string p in localPath)
			{
				// Reuses an existing child with the same name, so duplicate paths add nothing.
				if(current.Element(p)==null)
				{
					current.Add(new TreeElement(p));
				}
				current=current.Element(p);
			}
		}
	}
	
	//clear last underscore and space
	public static string clearName(string str)
	{
		char[] chArr=str.ToCharArray();
		for(int i=chArr.Length-1;i>=0;i--)
		{
			if(chArr[i]=='_' || chArr[i]==' ')
			{
				chArr[i]='%';
			}else{
				break;
			}
		}
		return new string(chArr).Replace("%",string.Empty);
	}
	
	public static string groupNameToPath(string groupName)
	{		
		string res=groupName.Replace("__","/");
		res=clearName(res);		
		return res;
	}
	
}


[System.Serializable]
public class TreeElement
{
	public string name;
	
	public string path;
	
	public List<TreeElement> elements=new List<TreeElement>();
	
	public TreeElement(string name)
	{
		this.name=name;
	}
	
	public TreeElement Element(string name)
	{		
		foreach(TreeElement e in elements)
		{			
			if(e.name==name)
			{
				return e;
			}
		}
		return null;
	}
	public void Add(TreeElement element)
	{
		elements.Add(element);
		// The root's path is null, so its children first get "/name", and the leading slash is
		// removed; "a__b_ " thus yields paths "a" and "a/b".
		element.path=path+"/"+element.name;
		if(element.path.IndexOf("/")==0)
			element.path=element.path.Remove(0,1);
	}
}
