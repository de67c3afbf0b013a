/*
 * Message kinds: start, move, end, avatar and point.
 */
namespace Solletra
{
	internal enum jeMesID
	{
		Start,
		Move,
		End,
		Ava,
		Point
	}
}
