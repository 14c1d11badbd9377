// Stand-in for the app's web service: `dotnet run --project stubs/ApiServer -- --urls URL data.json [--maintenance]`.
ApiServer.Server.Start(args).WaitForShutdown();
