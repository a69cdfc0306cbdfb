/*
 * Boot step that starts the SVG library load and calls completion as soon as bootstrap returns,
 * without waiting for the load callback, so lookups may still miss at that point.
 */
using System;

public sealed class SvgLibraryBooter : BootableMonoBehaviour
{
	public override void bootstrap(Action completion)
	{
		SingletonMono<SvgLibrary>.instance.bootstrap();
		completion();
	}
}
