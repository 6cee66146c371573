using System;

namespace Devart.ReviewAssistant.Models
{
    /// <summary>
    /// сущность имеющая Id
    /// </summary>
    public interface IGuidItem
    {
        Guid Id { get; set; }
    }
}
