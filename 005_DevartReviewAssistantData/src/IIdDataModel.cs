/*
 * Adds a settable Guid identifier on top of the row-info contract; the deletable contract builds
 * on this one.
 */
using System;

namespace Devart.ReviewAssistant.Data
{
    public interface IIdDataModel : IRowInfoDataModel
    {
        Guid Id { get; set; }
    }
}
