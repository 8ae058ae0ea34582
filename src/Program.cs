// Awaits StartAsync with Em2sStartup, using start options built from the command-line args.
await Lordetro.Em2s.Application.Foundation.Em2sApplication.StartAsync<Lordetro.Em2s.Application.Foundation.Em2sStartup>(Lordetro.Em2s.Application.Foundation.ApplicationStartOptions.Create(args));
