namespace Mathematics
{
  /// <summary>
  /// How an operation takes its operands.
  /// </summary>
  internal enum OperationType
  {
    OneSidedLeft,
    TwoSidedLeftAssociative,
    TwoSidedRightAssociative,
    OneSidedRightAndTwoSidedLeftAssociative
  }
}
