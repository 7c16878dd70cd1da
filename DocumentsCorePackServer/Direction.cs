/// <summary>
/// Two-valued enum naming a direction: incoming or outgoing.
/// </summary>
public enum Direction { Incoming, Outgoing };
