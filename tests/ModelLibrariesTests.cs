using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Nodes;
using Ixtalor.SharedEntity.Models;
using Newtonsoft.Json;
using V1 = Ixtalor.Cl.Models.StreamDataCollector;
using V2 = Ixtalor.Cl.Models.StreamDataCollector.v2;

namespace Tests;

public class ModelLibrariesTests
{
    /// <summary>
    /// validateAllProperties makes every attribute run, not only Required.
    /// </summary>
    private static bool IsValid(object model) =>
        Validator.TryValidateObject(model, new ValidationContext(model), new List<ValidationResult>(), validateAllProperties: true);

    [Fact]
    public void PostModels_AreValidated()
    {
        var workGroup = new SharedToWorkGroupPostViewModel { Id = 7, Grants = new[] { "read", "write" } };
        Assert.True(IsValid(workGroup));
        Assert.True(IsValid(new SharedToPostViewModel { SharedToWorkGroups = new[] { workGroup } }));
        Assert.True(IsValid(new SharedToAllPostViewModel { Grants = new[] { "basic-read" } }));

        Assert.False(IsValid(new SharedToAllPostViewModel { Grants = new[] { "read", "delete" } }));
        // An empty work-group list must fail validation.
        Assert.False(IsValid(new SharedToPostViewModel { SharedToWorkGroups = Enumerable.Empty<SharedToWorkGroupPostViewModel>() }));
        Assert.False(IsValid(new SharedToWorkGroupPostViewModel { Id = 0 }));
    }

    [Fact]
    public void StreamModels_GetTheSameNamesFromBothSerializers()
    {
        var v1 = new V1.StreamDataViewModel<int>(5) { StreamId = 3 };
        var v2 = new V2.StreamDataViewModel<int>(5) { Stream = { Id = 3 } };

        // Both serializers are checked because each reads its own attributes; the names must match
        // whichever one writes the model.
        foreach (var json in new[] { JsonConvert.SerializeObject(v1), System.Text.Json.JsonSerializer.Serialize(v1) })
        {
            var node = JsonNode.Parse(json)!;
            // V1 keeps the stream id under a single key named "_stream.id", dot included, not a
            // nested object.
            Assert.Equal(3, (long)node["_stream.id"]!);
            Assert.Equal(5, (int)node["source"]!);
            Assert.Equal(v1.RawId.ToString(), (string)node["_rawId"]!);
        }

        foreach (var json in new[] { JsonConvert.SerializeObject(v2), System.Text.Json.JsonSerializer.Serialize(v2) })
        {
            var node = JsonNode.Parse(json)!;
            Assert.Equal(3, (long)node["_stream"]!["id"]!);
            // V2 nests the id under "_stream", so the dotted key must be absent.
            Assert.Null(node["_stream.id"]);
            Assert.Equal(5, (int)node["source"]!);
            Assert.NotNull(node["_userspaceId"]);
        }
    }
}
