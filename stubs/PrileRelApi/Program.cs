// Stand-in for the PrileRel web API: start it with --urls, e.g. --urls http://localhost:5080
PrileRel.StubApi.PrileRelApi.Create(args).Run();
