namespace Watermark.Shared.Models;
