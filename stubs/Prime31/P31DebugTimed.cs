// Stand-in for Prime31's P31DebugTimed and P31DebugColour (Prime31 plugins' debug log): the message goes to the Unity console.
public enum P31DebugColour
{
	HotPink
}

public static class P31DebugTimed
{
	public static void OutputColouredClassMethodMessage(P31DebugColour colour, string className, string methodName, string message)
	{
		UnityEngine.Debug.Log(string.Format("[{0:HH:mm:ss.fff}] {1}.{2}: {3}", System.DateTime.Now, className, methodName, message));
	}
}
