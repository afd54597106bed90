namespace FenleLia.Core.Conversion;

/// <summary>
/// Outcome of a folder conversion: TotalFiles is always ConvertedFiles + FailedFiles, and Errors
/// holds one "file: message" line per failed file.
/// </summary>
public sealed record BatchConvertReport(int TotalFiles, int ConvertedFiles, int FailedFiles, IReadOnlyList<string> Errors);
