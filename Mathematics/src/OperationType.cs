/*
 * Lists four operation kinds, each pairing one- or two-sided operands with an associativity
 * direction.
 */
namespace Mathematics
{
  internal enum OperationType
  {
    OneSidedLeftAssociative,
    TwoSidedLeftAssociative,
    TwoSidedRightAssociative,
    OneSidedRightAndTwoSidedLeftAssociative
  }
}
