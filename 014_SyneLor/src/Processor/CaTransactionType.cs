/*
 * Transaction kinds, numbered from 1: Normal 1, Global 2, Unidentified 3.
 */
namespace SyneLor.Processor
{
	public enum CaTransactionType
	{
		CaTransactionNormal = 1,
		CaTransactionGlobal,
		CaTransactionUnidentified
	}
}
