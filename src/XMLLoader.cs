/*
 * Holds parsed XML as nested Hashtables mapping child names to values or to XMLNodeList arrays of
 * nodes, and resolves >-separated paths through them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Schema;
using System;

public class XMLNode : Hashtable 
{
	public XMLNode() : base() { }
	
	public XMLNodeList GetNodeList(string path) 
	{
		return (XMLNodeList)GetObject(path);
	}
	
	public XMLNode GetNode(string path) 
	{
		return (XMLNode)GetObject(path);
	}
	
	public string GetValue(string path) 
	{
		return GetObject(path) as string;
	}
	
	/// <summary>
	/// A name segment reads a child, and after a list the next segment is a numeric index; e.g.
	/// D&gt;0&gt;T gives the T list of the first D. A path ending at a list returns the list, while
	/// a non-list value before the end is logged and returned early.
	/// </summary>
	private object GetObject(string path) 
	{
		// Get a List of nodes from our path
		string[] nodePath = path.Split(">"[0]);
		XMLNode curNode = this;
		object retObj = null;
		XMLNodeList curList = null;
		bool useList = false;
		
		for(int i = 0; i < nodePath.Length; i++) 
		{
			if (useList)
			{
				retObj = curNode = (XMLNode)curList[int.Parse(nodePath[i])];
				useList = false;
			}
			else
			{
				retObj = curNode[nodePath[i]];
				if (retObj is ArrayList)
				{
					curList = (XMLNodeList)retObj;
					useList = true;
				}
				else
				{
					if (i != nodePath.Length-1)
					{
						string retPath = string.Empty;
						for(int j=0; j<= i; j++)
							retPath += ">" + nodePath[j];
						Debug.Log("xml path search truncated. Wanted: " + path + " got: " + retPath);
					}
					return retObj;
				}
			}
		}
		if (useList)
			return curList;
		return curNode;
	}
}

public class XMLNodeList : ArrayList
{
	public XMLNodeList() : base() {}
}
