/*
 * Logs one socket connection attempt under a logger named after the host and port. BeginConnect
 * starts the stopwatch that ConnectionEstablished and Error report on. Timeout records the limit,
 * so a later Error can say whether it had expired. Error also sends the exception through
 * NetworkErrorHandler.
 */
using System;
using System.Diagnostics;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.Sockets
{
	public class SocketLogger
	{
		private readonly ILogger _logger;
		private readonly Stopwatch _stopwatch;
		/// <summary>
		/// Stays null until Timeout is called, and Error reads null as the timeout not having
		/// elapsed.
		/// </summary>
		private int? _timeoutSeconds;

		public SocketLogger(string host, int port)
		{
			_logger = LoggerFactory.GetClassLogger($"Socket to {host}:{port}");
			_stopwatch = new Stopwatch();
		}

		public void Timeout(int timeoutSeconds)
		{
			_timeoutSeconds = timeoutSeconds;
			_logger.Info($"Timeout {_timeoutSeconds} sec has expired");
		}

		public void ConnectionEstablished()
		{
			_stopwatch.Stop();
			_logger.Info($"Connection established in {_stopwatch.ElapsedMilliseconds} ms");
		}

		public void BeginConnect()
		{
			_logger.Info("Establishing socket connection");
			_stopwatch.Start();
		}

		public void Error(AggregateException resultException)
		{
			_logger.Warn(resultException, $"Socket error occured. "
			                              + $"Timeout elapsed: " + (_timeoutSeconds.HasValue ? $"{_timeoutSeconds} sec elapsed" : "false") + ". "
			                              + $"Total elapsed milliseconds until error: {_stopwatch.ElapsedMilliseconds} ms.");
			NetworkErrorHandler.Handle(resultException, "Socket error occurred", _logger);
		}
	}
}
