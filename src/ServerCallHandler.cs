// Receives the server's answer to a call.
public delegate void ServerCallHandler(ServerObjects.ServerObj_Response response);
