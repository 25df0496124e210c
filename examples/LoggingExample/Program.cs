using System;
using System.Threading;
using Minerex.Financial.Core.Logging;

/// <summary>
/// Logs a few events to the flat and XML files that App.config names, under logs/.
/// </summary>
static class Program
{
	enum Shop { Order, Payment }

	static void Main()
	{
		Logger.StartLogging("LoggingExample", "1.0");

		ILogContext order = Logger.Log(ContextBuilder.Add(null, "customer", "alice"), Shop.Order, Category.Info, "amount", 42);
		Thread.Sleep(20);
		Logger.EndTimeSpan(order);

		try
		{
			throw new InvalidOperationException("card declined");
		}
		catch (Exception ex)
		{
			Logger.Log(order, Shop.Payment, Category.Error, ex);
		}

		LogContextHelperApi helper = new LogContextHelperApi();
		helper.Add("customer", "bob");
		helper.Log(Shop.Order, Category.Info, "second order");

		Logger.EndLogging();
		Console.WriteLine("Logged to logs/example.log and logs/example-{0:yyyyMMdd}.xml", DateTime.Now);
	}
}
