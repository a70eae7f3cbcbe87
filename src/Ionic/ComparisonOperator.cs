/*
 * Comparison operators; each Description attribute holds the written symbol, e.g. >= for
 * GreaterThanOrEqualTo.
 */
using System.ComponentModel;

namespace Ionic
{
	internal enum ComparisonOperator
	{
		[Description(">")]		GreaterThan,
		[Description(">=")]		GreaterThanOrEqualTo,
		[Description("<")]		LesserThan,
		[Description("<=")]		LesserThanOrEqualTo,
		[Description("=")]		EqualTo,
		[Description("!=")]		NotEqualTo
	}
}
