/*
 * An event argument type that adds no data to EventArgs.
 */
using System;
namespace Sky.Help
{
	public class CompletedEventArgs : EventArgs
	{
	}
}
