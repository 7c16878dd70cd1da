/*
 * Keeps debug state for one context, namely a depth counter, a text buffer and a new random
 * session id, behind explicit IDebugContext members.
 */
using System.Text;
using System;

public class DebugContext : IDebugContext
{
	public int ActiveCount;
	public StringBuilder TextBuffer;
	public Guid Identifier;

	public DebugContext()
	{
		TextBuffer = new StringBuilder();
		Identifier = Guid.NewGuid();
	}

	/// <summary>
	/// The getter and setter read and write the public ActiveCount field directly.
	/// </summary>
	int IDebugContext.Depth
	{
		get { return ActiveCount; }
		set { ActiveCount = value; }
	}

	StringBuilder IDebugContext.Buffer
	{
		get { return TextBuffer; }
	}

	Guid IDebugContext.SessionId
	{
		get { return Identifier; }
	}
}
