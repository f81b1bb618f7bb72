/// <summary>The connection_type of a user connection; NONE for a user with no connection.</summary>
public enum User_SetUserConnection_ConnectionTypes
{
    NONE = -1,
    FRIEND = 0,
    BLOCKED = 1
}
