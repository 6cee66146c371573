/*
 * Merges stored row timestamps with incoming model ones: it keeps the earliest creation time and
 * the latest modification time, and treats DateTime.MinValue as unset on both sides.
 */
using System;

using Common = Devart.ReviewAssistant.Common;
using Contracts = Devart.ReviewAssistant.Contracts;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

/// <summary>
/// Provides util functions for <see cref="Data.IRowInfoDataModel"/> instances.
/// </summary>
public static class RowInfoMerger {
  /// <summary>
  /// Updates date attribuites (<see cref="Data.RowInfo.Created"/> and <see cref="Data.RowInfo.Modified"/>) by specified source <see cref="Models.RowInfo"/> instance.
  /// </summary>
  /// <param name="dataModel"></param>
  /// <param name="modelEntity"></param>
  public static void ApplyRowInfo(Data.IRowInfoDataModel dataModel, Models.RowInfo modelEntity) {
    // Assigns a newly built RowInfo instead of changing the old one, so code still holding the old
    // reference keeps the old values.
    dataModel.RowInfo = MergeRowInfo(dataModel.RowInfo, modelEntity);
  }

  /// <summary>
  /// Updates date attribuites (<see cref="Data.RowInfo.Created"/> and <see cref="Data.RowInfo.Modified"/>) by specified source <see cref="Data.RowInfo"/> instance.
  /// </summary>
  /// <param name="dataAttributes"></param>
  /// <param name="modelEntity"></param>
  public static Data.RowInfo MergeRowInfo(Data.RowInfo dataAttributes, Models.RowInfo modelEntity) {
    // Starts from the model values; the version always comes from the model, and with no stored
    // RowInfo the model values pass through unchanged.
    DateTime created = modelEntity.Created;
    DateTime modified = modelEntity.Modified;
    int version = modelEntity.Version;
    if (dataAttributes != null) {
      if (dataAttributes.Created != DateTime.MinValue) {
        // In ticks: model Created 500 with stored 300 gives 300, and model MinValue with stored
        // 300 also gives 300. Modified works the other way: model 700 with stored 900 gives 900.
        if (created == DateTime.MinValue || created > dataAttributes.Created)
          created = dataAttributes.Created;
      }
      if (dataAttributes.Modified != DateTime.MinValue) {
        if (modified == DateTime.MinValue || modified < dataAttributes.Modified)
          modified = dataAttributes.Modified;
      }
    }
    // return value should not be null because of further use
    return new Data.RowInfo(created, modified, version);
  }
}
