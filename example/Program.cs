using System;
using Core.Logging;
using Core.Logging.LoggerContext;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

// Publishes each line read from standard input, with one context pair, to the exchange that
// appsettings.json names; ends at the end of input.
using var host = Host.CreateDefaultBuilder(args)
    .UseContentRoot(AppContext.BaseDirectory)
    .ConfigureLogging((context, logging) => logging.AddRmq(context.Configuration.GetSection("RmqLogger")))
    .Build();

var logger = host.Services.GetRequiredService<ILogger<Program>>();
LoggerLogicalContext.Set("Source", "stdin");

string line;
while ((line = Console.ReadLine()) != null)
    logger.LogInformation("{Line}", line);
