// Stand-in for the servers the agent talks to, on this machine only (127.0.0.1, port from --urls):
// the agent-management API that the registration CLI calls and the ECM API that the transfer
// service calls. Start it with --urls http://127.0.0.1:5080 --AccessCode CODE --DataFolder PATH.
ServerStandIn.StandIn.Create(args).Run();
