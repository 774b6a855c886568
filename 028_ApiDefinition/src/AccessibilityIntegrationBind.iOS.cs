/*
 * Exposes the native Objective-C class AccessibillityIntegrationClass to managed code by sending
 * Objective-C messages through typed P/Invoke declarations of the libobjc messaging functions.
 * Messaging holds one extern declaration for each needed pairing of return type and argument
 * types. The wrapper class resolves its selectors and its class handle once, when the type is
 * initialized. Each member first checks IsDirectBinding, which the constructors set. It then sends
 * the message either to the object itself or through SuperHandle, and converts the result: BOOL
 * bytes become bool, native strings are copied to managed strings, and rectangles are returned in
 * the way the platform's calling convention requires.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Foundation;
using ObjCRuntime;
using CoreGraphics;
using CoreFoundation;
using ApiDefinition;

namespace ApiDefinition
{

	/// <summary>
	/// objc_msgSend has no fixed signature, so each extern here binds the same entry point with one
	/// concrete C# signature. The argument and return types must exactly match the Objective-C
	/// method being called, or the registers and stack will be read wrongly. The Super variants
	/// take a pointer to an objc_super structure as the receiver, not an object.
	/// </summary>
	static class Messaging {
		/// <summary>
		/// Absolute path of the Objective-C runtime library shared by every DllImport below.
		/// </summary>
		internal const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern IntPtr IntPtr_objc_msgSend (IntPtr receiever, IntPtr selector);
		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern IntPtr IntPtr_objc_msgSendSuper (IntPtr receiever, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiever, IntPtr selector, IntPtr arg1);
		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern IntPtr IntPtr_objc_msgSendSuper_IntPtr (IntPtr receiever, IntPtr selector, IntPtr arg1);

		/// <summary>
		/// Objective-C BOOL is one byte, so it is marshalled as byte and callers treat any nonzero
		/// value as true.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern byte bool_objc_msgSend (IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern byte bool_objc_msgSendSuper (IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern NativeHandle NativeHandle_objc_msgSend (IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern NativeHandle NativeHandle_objc_msgSendSuper (IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern CGRect CGRect_objc_msgSend (IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern CGRect CGRect_objc_msgSendSuper (IntPtr receiver, IntPtr selector);

		/// <summary>
		/// On non-ARM64 calling conventions a CGRect is too large to come back in registers, so the
		/// caller passes a pointer and the _stret entry point writes the result into it.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend_stret")]
		public static unsafe extern void CGRect_objc_msgSend_stret (CGRect* retval, IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper_stret")]
		public static unsafe extern void CGRect_objc_msgSendSuper_stret (CGRect* retval, IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern int int_objc_msgSend (IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper (IntPtr receiver, IntPtr selector);

		/// <summary>
		/// NSRange is two pointer-sized fields, so it is returned by value and needs no _stret
		/// variant.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern NSRange NSRange_objc_msgSend (IntPtr receiver, IntPtr selector);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern NSRange NSRange_objc_msgSendSuper (IntPtr receiver, IntPtr selector);

		/// <summary>
		/// The int then NativeHandle argument order matches the SetProcessID:bundleID: selector.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern void void_objc_msgSend_int_NativeHandle (IntPtr receiver, IntPtr selector, int arg1, NativeHandle arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern void void_objc_msgSendSuper_int_NativeHandle (IntPtr receiver, IntPtr selector, int arg1, NativeHandle arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern NativeHandle NativeHandle_objc_msgSend_int_int (IntPtr receiver, IntPtr selector, int arg1, int arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern NativeHandle NativeHandle_objc_msgSendSuper_int_int (IntPtr receiver, IntPtr selector, int arg1, int arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern byte bool_objc_msgSend_int_int (IntPtr receiver, IntPtr selector, int arg1, int arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern byte bool_objc_msgSendSuper_int_int (IntPtr receiver, IntPtr selector, int arg1, int arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern byte bool_objc_msgSend_int_int_NativeHandle (IntPtr receiver, IntPtr selector, int arg1, int arg2, NativeHandle arg3);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern byte bool_objc_msgSendSuper_int_int_NativeHandle (IntPtr receiver, IntPtr selector, int arg1, int arg2, NativeHandle arg3);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
		public static extern int int_objc_msgSend_bool (IntPtr receiver, IntPtr selector, byte arg1);

		[DllImport (LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_bool (IntPtr receiver, IntPtr selector, byte arg1);

		/// <summary>
		/// Compared with a wrapper instance's runtime assembly to decide whether messages go
		/// directly to the object or through its super handle.
		/// </summary>
		internal static System.Reflection.Assembly this_assembly = typeof (Messaging).Assembly;

	}
}

namespace AccessibillityIntegration
{
	

	/// <summary>
	/// The true argument marks this type as a wrapper around an existing native class, not a new
	/// class to be registered with the Objective-C runtime.
	/// </summary>
	[Register("AccessibillityIntegrationClass", true)]
	public class AccessibillityIntegrationClass : NSObject
	{

		/// <summary>
		/// Each selector is kept as a string constant beside a handle that is looked up once, so no
		/// call pays for a selector lookup except the init constructor, which looks up "init" each
		/// time.
		/// </summary>
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selCaretX = "Caret";
		static readonly NativeHandle selCaretXHandle = Selector.GetHandle("Caret");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selCheckAccess_X = "CheckAccess:";
		static readonly NativeHandle selCheckAccess_XHandle = Selector.GetHandle("CheckAccess:");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selDocumentX = "Document";
		static readonly NativeHandle selDocumentXHandle = Selector.GetHandle("Document");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selElementSupportedX = "ElementSupported";
		static readonly NativeHandle selElementSupportedXHandle = Selector.GetHandle("ElementSupported");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selHasCaretX = "HasCaret";
		static readonly NativeHandle selHasCaretXHandle = Selector.GetHandle("HasCaret");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selHasSelectionX = "HasSelection";
		static readonly NativeHandle selHasSelectionXHandle = Selector.GetHandle("HasSelection");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selHighlight_Ending_X = "Highlight:ending:";
		static readonly NativeHandle selHighlight_Ending_XHandle = Selector.GetHandle("Highlight:ending:");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selIsEditableX = "IsEditable";
		static readonly NativeHandle selIsEditableXHandle = Selector.GetHandle("IsEditable");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selLanguageX = "Language";
		static readonly NativeHandle selLanguageXHandle = Selector.GetHandle("Language");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selReplace_Ending_WithText_X = "Replace:ending:withText:";
		static readonly NativeHandle selReplace_Ending_WithText_XHandle = Selector.GetHandle("Replace:ending:withText:");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSelectionX = "Selection";
		static readonly NativeHandle selSelectionXHandle = Selector.GetHandle("Selection");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSelectionCoordinatesX = "SelectionCoordinates";
		static readonly NativeHandle selSelectionCoordinatesXHandle = Selector.GetHandle("SelectionCoordinates");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selSetProcessID_BundleID_X = "SetProcessID:bundleID:";
		static readonly NativeHandle selSetProcessID_BundleID_XHandle = Selector.GetHandle("SetProcessID:bundleID:");

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		const string selText_Ending_X = "Text:ending:";
		static readonly NativeHandle selText_Ending_XHandle = Selector.GetHandle("Text:ending:");

		/// <summary>
		/// Handle of the native class, found by name; ClassHandle returns it so the NSObject base
		/// knows which native class this wrapper stands for.
		/// </summary>
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly NativeHandle class_ptr = Class.GetHandle("AccessibillityIntegrationClass");

		public override NativeHandle ClassHandle => class_ptr;

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export("init")]
		public AccessibillityIntegrationClass() : base(NSObjectFlag.Empty)
		{
			// The test is by assembly, not by exact type, so a subclass declared in this same
			// assembly also binds directly, while a subclass from any other assembly goes through
			// SuperHandle.
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				// Passing NSObjectFlag.Empty to the base makes it skip the default initialization,
				// so init is sent here; InitializeHandle stores the handle that init returns,
				// which may be a different object from the one allocated.
				InitializeHandle(Messaging.IntPtr_objc_msgSend(this.Handle, Selector.GetHandle("init")), "init");
			} else {
				// Sending init through SuperHandle reaches the native implementation rather than
				// an init override exported by a managed subclass.
				InitializeHandle(Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, Selector.GetHandle("init")), "init");
			}
		}

		/// <summary>
		/// Lets subclasses skip the init call here and run their own initializer; only the binding
		/// mode is set.
		/// </summary>
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected AccessibillityIntegrationClass(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;

		}

		/// <summary>
		/// Wraps a native object that already exists, without sending any message; used when a
		/// native pointer must be surfaced as this managed type.
		/// </summary>
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected internal AccessibillityIntegrationClass(NativeHandle handle) : base(handle)
		{
			IsDirectBinding = GetType().Assembly == Messaging.this_assembly;

		}

		[Export("CheckAccess:")]
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual int CheckAccess(bool show)
		{
			if (IsDirectBinding) {
				// The managed bool is turned into the byte 1 or 0 for the BOOL parameter; the int
				// result is returned unchanged.
				return Messaging.int_objc_msgSend_bool(this.Handle, selCheckAccess_XHandle, show ? (byte)1 : (byte)0);
			} else {
				return Messaging.int_objc_msgSendSuper_bool(this.SuperHandle, selCheckAccess_XHandle, show ? (byte)1 : (byte)0);
			}
		}

		[Export("Highlight:ending:")]
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual bool Highlight(int start, int end)
		{
			byte ret;
			if (IsDirectBinding) {
				// start and end go through as plain ints, so the receiver alone decides how ranges
				// that are reversed or out of bounds are handled.
				ret = Messaging.bool_objc_msgSend_int_int(this.Handle, selHighlight_Ending_XHandle, start, end);
			} else {
				ret = Messaging.bool_objc_msgSendSuper_int_int(this.SuperHandle, selHighlight_Ending_XHandle, start, end);
			}
			// Any nonzero byte counts as true, so a native result of 2 still yields true.
			return ret != 0;
		}

		[Export("Replace:ending:withText:")]
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual bool Replace(int start, int end, string text)
		{
			// A null text is rejected before any native string is created, so nothing has to be
			// released on this path.
			if (text is null)
				ThrowHelper.ThrowArgumentNullException(nameof(text));
			// Creates a native string that this method owns; it has to stay alive until the
			// message returns and then be released.
			NativeHandle handle = CFString.CreateNative(text);
			byte ret;
			if (IsDirectBinding) {
				ret = Messaging.bool_objc_msgSend_int_int_NativeHandle(this.Handle, selReplace_Ending_WithText_XHandle, start, end, handle);
			} else {
				ret = Messaging.bool_objc_msgSendSuper_int_int_NativeHandle(this.SuperHandle, selReplace_Ending_WithText_XHandle, start, end, handle);
			}
			// Released after the result byte has been captured; for example, Replace(3, 7, "abc")
			// creates the string, sends it as the third argument, frees it, and then converts the
			// result byte.
			CFString.ReleaseNative(handle);
			return ret != 0;
		}

		[Export("SetProcessID:bundleID:")]
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual void SetProcessID(int processID, string bundleID)
		{
			// Same ownership pattern as Replace: check for null, create the native string, send
			// it, then release it.
			if (bundleID is null)
				ThrowHelper.ThrowArgumentNullException(nameof(bundleID));
			NativeHandle handle = CFString.CreateNative(bundleID);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_NativeHandle(this.Handle, selSetProcessID_BundleID_XHandle, processID, handle);
			} else {
				Messaging.void_objc_msgSendSuper_int_NativeHandle(this.SuperHandle, selSetProcessID_BundleID_XHandle, processID, handle);
			}
			CFString.ReleaseNative(handle);
		}

		[Export("Text:ending:")]
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string? Text(int start, int end)
		{
			if (IsDirectBinding) {
				// CFString.FromHandle copies the returned native string into a managed one; the
				// nullable return type allows for a nil result.
				return CFString.FromHandle(Messaging.NativeHandle_objc_msgSend_int_int(this.Handle, selText_Ending_XHandle, start, end));
			} else {
				return CFString.FromHandle(Messaging.NativeHandle_objc_msgSendSuper_int_int(this.SuperHandle, selText_Ending_XHandle, start, end));
			}
		}

		/// <summary>
		/// Read-only: only a getter is exported, and the native int is returned with no conversion.
		/// </summary>
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual int Caret {
			[Export("Caret")]
			get => IsDirectBinding
				 ? Messaging.int_objc_msgSend(this.Handle, selCaretXHandle)
				 : Messaging.int_objc_msgSendSuper(this.SuperHandle, selCaretXHandle);
		}

		/// <summary>
		/// The NSRange comes back by value from the native getter; the Location and Length fields
		/// are passed through unchanged.
		/// </summary>
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual NSRange Document {
			[Export("Document")]
			get => IsDirectBinding
				 ? Messaging.NSRange_objc_msgSend(this.Handle, selDocumentXHandle)
				 : Messaging.NSRange_objc_msgSendSuper(this.SuperHandle, selDocumentXHandle);
		}

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual bool ElementSupported {
			[Export("ElementSupported")]
			get {
				byte ret;
				if (IsDirectBinding) {
					ret = Messaging.bool_objc_msgSend(this.Handle, selElementSupportedXHandle);
				} else {
					ret = Messaging.bool_objc_msgSendSuper(this.SuperHandle, selElementSupportedXHandle);
				}
				// The same pattern repeats in HasCaret, HasSelection and IsEditable: read a BOOL
				// byte and map nonzero to true.
				return ret != 0;
			}
		}

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual bool HasCaret {
			[Export("HasCaret")]
			get {
				byte ret;
				if (IsDirectBinding) {
					ret = Messaging.bool_objc_msgSend(this.Handle, selHasCaretXHandle);
				} else {
					ret = Messaging.bool_objc_msgSendSuper(this.SuperHandle, selHasCaretXHandle);
				}
				return ret != 0;
			}
		}

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual bool HasSelection {
			[Export("HasSelection")]
			get {
				byte ret;
				if (IsDirectBinding) {
					ret = Messaging.bool_objc_msgSend(this.Handle, selHasSelectionXHandle);
				} else {
					ret = Messaging.bool_objc_msgSendSuper(this.SuperHandle, selHasSelectionXHandle);
				}
				return ret != 0;
			}
		}

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual bool IsEditable {
			[Export("IsEditable")]
			get {
				byte ret;
				if (IsDirectBinding) {
					ret = Messaging.bool_objc_msgSend(this.Handle, selIsEditableXHandle);
				} else {
					ret = Messaging.bool_objc_msgSendSuper(this.SuperHandle, selIsEditableXHandle);
				}
				return ret != 0;
			}
		}

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual string? Language {
			[Export("Language")]
			get {
				if (IsDirectBinding) {
					// Copies the native string returned for the Language selector; a nil handle
					// gives null, as the nullable type allows.
					return CFString.FromHandle(Messaging.NativeHandle_objc_msgSend(this.Handle, selLanguageXHandle));
				} else {
					return CFString.FromHandle(Messaging.NativeHandle_objc_msgSendSuper(this.SuperHandle, selLanguageXHandle));
				}
			}
		}

		/// <summary>
		/// Same by-value NSRange getter as Document, using the Selection selector.
		/// </summary>
		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual NSRange Selection {
			[Export("Selection")]
			get => IsDirectBinding
				 ? Messaging.NSRange_objc_msgSend(this.Handle, selSelectionXHandle)
				 : Messaging.NSRange_objc_msgSendSuper(this.SuperHandle, selSelectionXHandle);
		}

		[BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe CGRect SelectionCoordinates {
			[Export("SelectionCoordinates")]
			get {
				CGRect ret;
				if (IsDirectBinding) {
					// ARM64 returns a CGRect in registers, so the plain entry point is used there
					// and its result is assigned directly.
					if (Runtime.IsARM64CallingConvention) {
						ret = Messaging.CGRect_objc_msgSend(this.Handle, selSelectionCoordinatesXHandle);
					} else {
						// Elsewhere the struct is returned through a hidden pointer, so the
						// address of the local ret is passed and the runtime fills it in before it
						// is returned. This is why the property is marked unsafe.
						Messaging.CGRect_objc_msgSend_stret(&ret, this.Handle, selSelectionCoordinatesXHandle);
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						ret = Messaging.CGRect_objc_msgSendSuper(this.SuperHandle, selSelectionCoordinatesXHandle);
					} else {
						Messaging.CGRect_objc_msgSendSuper_stret(&ret, this.SuperHandle, selSelectionCoordinatesXHandle);
					}
				}
				return ret;
			}
		}
	}
}
