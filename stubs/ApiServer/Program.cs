// Stand-in for the company's HR web API and the log collector: starts the server (see ApiServerHost).
ApiServer.ApiServerHost.Create(args).Run();
