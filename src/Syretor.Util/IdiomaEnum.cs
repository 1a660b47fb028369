/*
 * Numbers four languages from 1 upward, so the value zero matches no member.
 */
namespace Syretor.Util;

internal enum IdiomaEnum : int
{
	Portugues = 1,
	Ingles = 2,
	Chines = 3,
	Japones = 4,
}
