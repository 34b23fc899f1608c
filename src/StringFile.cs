/*
 * A string-to-string dictionary with a file name that JSON serialisation leaves out.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class StringFile : Dictionary<string, string>
{
	[JsonIgnore]
	public string fileName;
}
