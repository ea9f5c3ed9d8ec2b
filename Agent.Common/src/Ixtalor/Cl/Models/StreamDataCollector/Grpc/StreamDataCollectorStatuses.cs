#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ixtalor.Cl.Models.StreamDataCollector.Grpc {

  #region Enums
  /// <summary>
  ///Статусы
  /// </summary>
  public enum StreamDataCollectorStatuses {
    /// <summary>
    ///Неизвестный статус
    /// </summary>
    [pbr::OriginalName("STREAM_DATA_COLLECTOR_STATUSES_UNKNOWN")] Unknown = 0,
    /// <summary>
    ///Статус ОК
    /// </summary>
    [pbr::OriginalName("STREAM_DATA_COLLECTOR_STATUSES_OK")] Ok = 1,
    /// <summary>
    ///Статус НЕ ОК
    /// </summary>
    [pbr::OriginalName("STREAM_DATA_COLLECTOR_STATUSES_ERROR")] Error = 2,
  }

  #endregion

}

#endregion Designer generated code
