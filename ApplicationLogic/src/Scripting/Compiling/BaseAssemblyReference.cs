/*
 * Serializable base for assembly references: XmlInclude lets XmlSerializer handle the system, file
 * and project subclasses. Only FileName is stored, since the path, version, date, type and
 * existence members are marked XmlIgnore.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Scripting.Compiling
{
	[Serializable]
	[XmlInclude(typeof(SystemAssemblyReference))]
	[XmlInclude(typeof(FileAssemblyReference))]
	[XmlInclude(typeof(ProjectAssemblyReference))]
	public abstract class BaseAssemblyReference
	{
		public string FileName { get; set; }

		[XmlIgnore]
		public abstract string ResolvedPath { get; }
		[XmlIgnore]
		public abstract string Version { get; }
		[XmlIgnore]
		public abstract string ChangeDate { get; }
		[XmlIgnore]
		public abstract string AssemblyType { get; }
		[XmlIgnore]
		public abstract bool ReferenceExists { get; }

		public abstract BaseAssemblyReference Clone();
	}
}
