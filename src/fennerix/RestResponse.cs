/*
 * Result of a REST call: error, an optional HTTP status, content type and body.
 */
using Lib;
using System;

namespace fennerix
{
	internal struct RestResponse
	{
		public Exception error;
		public int? httpStatus;
		public string contentType;
		public Lib.Data body;
	}
}
