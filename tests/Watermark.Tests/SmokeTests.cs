namespace Watermark.Tests;
