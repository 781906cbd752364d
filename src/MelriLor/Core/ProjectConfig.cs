using UnityEngine;

namespace MelriLor.Core
{
	/// <summary>
	/// The build's version and number, from the ProjectConfig asset in Resources.
	/// </summary>
	public class ProjectConfig : ScriptableObject
	{
		static ProjectConfig s_instance;

		public string BuildVersion;
		public string BuildNumber;

		public static ProjectConfig Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = Resources.Load<ProjectConfig>("ProjectConfig") ?? CreateInstance<ProjectConfig>();
				}
				return s_instance;
			}
		}
	}
}
