namespace SQLBeauty.Core.Dialects.Formatting;

/// <summary>Discriminates a <c>(</c> for the paren stack.</summary>
public enum ParenKind { Function, ColumnList, Generic }

/// <summary>Tracks how recently a bare <c>ADD</c> or <c>ADD COLUMN</c> was seen, for MySQL DDL action detection.</summary>
public enum AddState { None, AfterAdd, AfterAddColumn }
