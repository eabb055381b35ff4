/*
 * Builds Windows device and file-system I/O control codes as unsigned 32-bit values, so they can
 * be passed to native device-control calls. CTL_CODE packs four fields into one code. The static
 * readonly fields supply those fields: device types, access rights and transfer methods. The
 * FSCTL_ fields are codes computed from them through CTL_CODE. Because these are static readonly
 * fields rather than constants, their initializers run top to bottom when the class is first
 * touched. Any field must therefore be declared above every initializer that reads it, and the
 * declaration order is part of the class's correctness.
 */
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Infra.Util
{
  /// <summary>
  /// See https://msdn.microsoft.com/ru-ru/library/windows/desktop/aa363216.aspx
  /// </summary>
  [NoReorder]
  internal static class IoControlCodes
  {
    /// <summary>
    /// Combines a device type, function number, transfer method and access right into one code by
    /// shifting each into its own bit range and OR-ing them together. The device type goes at bit
    /// 16 and up, the access right at bits 14–15, the function at bits 2–13 and the method at bits
    /// 0–1. Nothing is masked, so the fields stay separate only when Method is below 4, Access is
    /// below 4 and Function is below 4096. A larger value spills into the next field's bits instead
    /// of raising an error. DeviceType values up to 65535 still fit in the uint after the 16-bit
    /// shift.
    /// </summary>
    internal static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
    {
      // Worked example with FSCTL_LOCK_VOLUME, which uses device 9, access 0, function 6 and
      // method 0. This gives (9 << 16) = 589824, plus (0 << 14) = 0, plus (6 << 2) = 24, plus 0,
      // for a result of 589848 (0x00090018).
      return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
    }

    /// <summary>
    /// Zero access adds no bits at bits 14–15. A code built with it therefore carries only device,
    /// function and method.
    /// </summary>
    internal static readonly uint FILE_ANY_ACCESS = 0;

    /// <summary>
    /// The FILE_DEVICE_ values are device-type numbers meant for CTL_CODE's DeviceType argument,
    /// which lands them at bit 16 and up. They appear sorted by name, not by value, and none of
    /// them depends on another field, so their relative order does not matter.
    /// </summary>
    internal static readonly uint FILE_DEVICE_8042_PORT = 39;

    internal static readonly uint FILE_DEVICE_ACPI = 50;

    internal static readonly uint FILE_DEVICE_BATTERY = 41;

    internal static readonly uint FILE_DEVICE_BEEP = 1;

    internal static readonly uint FILE_DEVICE_BIOMETRIC = 68;

    internal static readonly uint FILE_DEVICE_BLUETOOTH = 65;

    internal static readonly uint FILE_DEVICE_BUS_EXTENDER = 42;

    internal static readonly uint FILE_DEVICE_CD_ROM = 2;

    internal static readonly uint FILE_DEVICE_CD_ROM_FILE_SYSTEM = 3;

    internal static readonly uint FILE_DEVICE_CHANGER = 48;

    internal static readonly uint FILE_DEVICE_CONTROLLER = 4;

    internal static readonly uint FILE_DEVICE_CRYPT_PROVIDER = 63;

    internal static readonly uint FILE_DEVICE_DATALINK = 5;

    internal static readonly uint FILE_DEVICE_DFS = 6;

    internal static readonly uint FILE_DEVICE_DFS_FILE_SYSTEM = 53;

    internal static readonly uint FILE_DEVICE_DFS_VOLUME = 54;

    internal static readonly uint FILE_DEVICE_DISK = 7;

    internal static readonly uint FILE_DEVICE_DISK_FILE_SYSTEM = 8;

    internal static readonly uint FILE_DEVICE_DVD = 51;

    /// <summary>
    /// Every FSCTL_ code in this class passes this value as its device type. Each of those codes
    /// therefore has 9 &lt;&lt; 16 = 589824 (0x90000) as its high part. This field must stay above
    /// the first FSCTL_ initializer, or those codes would be built with device type 0.
    /// </summary>
    internal static readonly uint FILE_DEVICE_FILE_SYSTEM = 9;

    internal static readonly uint FILE_DEVICE_FIPS = 58;

    internal static readonly uint FILE_DEVICE_FULLSCREEN_VIDEO = 52;

    internal static readonly uint FILE_DEVICE_INFINIBAND = 59;

    internal static readonly uint FILE_DEVICE_INPORT_PORT = 10;

    internal static readonly uint FILE_DEVICE_KEYBOARD = 11;

    internal static readonly uint FILE_DEVICE_KS = 47;

    internal static readonly uint FILE_DEVICE_KSEC = 57;

    internal static readonly uint FILE_DEVICE_MAILSLOT = 12;

    internal static readonly uint FILE_DEVICE_MASS_STORAGE = 45;

    internal static readonly uint FILE_DEVICE_MIDI_IN = 13;

    internal static readonly uint FILE_DEVICE_MIDI_OUT = 14;

    internal static readonly uint FILE_DEVICE_MODEM = 43;

    internal static readonly uint FILE_DEVICE_MOUSE = 15;

    internal static readonly uint FILE_DEVICE_MT_COMPOSITE = 66;

    internal static readonly uint FILE_DEVICE_MT_TRANSPORT = 67;

    internal static readonly uint FILE_DEVICE_MULTI_UNC_PROVIDER = 16;

    internal static readonly uint FILE_DEVICE_NAMED_PIPE = 17;

    internal static readonly uint FILE_DEVICE_NETWORK = 18;

    internal static readonly uint FILE_DEVICE_NETWORK_BROWSER = 19;

    internal static readonly uint FILE_DEVICE_NETWORK_FILE_SYSTEM = 20;

    internal static readonly uint FILE_DEVICE_NETWORK_REDIRECTOR = 40;

    internal static readonly uint FILE_DEVICE_NULL = 21;

    internal static readonly uint FILE_DEVICE_PARALLEL_PORT = 22;

    internal static readonly uint FILE_DEVICE_PHYSICAL_NETCARD = 23;

    internal static readonly uint FILE_DEVICE_PMI = 69;

    internal static readonly uint FILE_DEVICE_PRINTER = 24;

    internal static readonly uint FILE_DEVICE_SCANNER = 25;

    internal static readonly uint FILE_DEVICE_SCREEN = 28;

    internal static readonly uint FILE_DEVICE_SERENUM = 55;

    internal static readonly uint FILE_DEVICE_SERIAL_MOUSE_PORT = 26;

    internal static readonly uint FILE_DEVICE_SERIAL_PORT = 27;

    internal static readonly uint FILE_DEVICE_SMARTCARD = 49;

    internal static readonly uint FILE_DEVICE_SMB = 46;

    internal static readonly uint FILE_DEVICE_SOUND = 29;

    internal static readonly uint FILE_DEVICE_STREAMS = 30;

    internal static readonly uint FILE_DEVICE_TAPE = 31;

    internal static readonly uint FILE_DEVICE_TAPE_FILE_SYSTEM = 32;

    internal static readonly uint FILE_DEVICE_TERMSRV = 56;

    internal static readonly uint FILE_DEVICE_TRANSPORT = 33;

    internal static readonly uint FILE_DEVICE_UNKNOWN = 34;

    internal static readonly uint FILE_DEVICE_VDM = 44;

    internal static readonly uint FILE_DEVICE_VIDEO = 35;

    internal static readonly uint FILE_DEVICE_VIRTUAL_DISK = 36;

    internal static readonly uint FILE_DEVICE_VMBUS = 62;

    internal static readonly uint FILE_DEVICE_WAVE_IN = 37;

    internal static readonly uint FILE_DEVICE_WAVE_OUT = 38;

    internal static readonly uint FILE_DEVICE_WPD = 64;

    /// <summary>
    /// The read (1) and write (2) access values are separate bits, so they can be OR-ed. For
    /// example, 1 | 2 = 3 sets both bits 14 and 15 once shifted.
    /// </summary>
    internal static readonly uint FILE_READ_ACCESS = 1;

    /// <summary>
    /// Alias that copies FILE_READ_ACCESS at initialization. It works only because FILE_READ_ACCESS
    /// is declared above it; placed earlier, it would hold 0.
    /// </summary>
    internal static readonly uint FILE_READ_DATA = FILE_READ_ACCESS;

    /// <summary>
    /// Alias for FILE_ANY_ACCESS, so codes built with either alias are identical. Both have access
    /// bits of 0.
    /// </summary>
    internal static readonly uint FILE_SPECIAL_ACCESS = FILE_ANY_ACCESS;

    internal static readonly uint FILE_WRITE_ACCESS = 2;

    /// <summary>
    /// Alias that copies FILE_WRITE_ACCESS (2). It is used by the write-only codes below, and
    /// together with FILE_READ_DATA by the read-write ones.
    /// </summary>
    internal static readonly uint FILE_WRITE_DATA = FILE_WRITE_ACCESS;

    /// <summary>
    /// Declared just before its first use in the next initializer. The codes below that use
    /// METHOD_NEITHER depend on this line coming first. Otherwise they would read the default 0 and
    /// silently become METHOD_BUFFERED codes.
    /// </summary>
    internal static readonly uint METHOD_NEITHER = 3;

    /// <summary>
    /// Worked example: (9 &lt;&lt; 16) = 589824, plus function (32 &lt;&lt; 2) = 128, plus method
    /// 3, gives 589955 (0x00090083). The access bits are 0.
    /// </summary>
    internal static readonly uint FSCTL_ALLOW_EXTENDED_DASD_IO = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 32, METHOD_NEITHER, FILE_ANY_ACCESS);

    /// <summary>
    /// METHOD_BUFFERED is declared between codes rather than with the other methods. It only has to
    /// precede the first initializer that uses it, which is the next one. Because its value is 0, a
    /// misplaced read would produce the same result, so the order here cannot be checked by
    /// comparing values.
    /// </summary>
    internal static readonly uint METHOD_BUFFERED = 0;

    /// <summary>
    /// Worked example: 589824 + (48 &lt;&lt; 2) = 589824 + 192 = 590016 (0x000900C0). Method and
    /// access both contribute 0.
    /// </summary>
    internal static readonly uint FSCTL_CREATE_OR_GET_OBJECT_ID = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 48, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_CREATE_USN_JOURNAL = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 57, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_CSC_INTERNAL = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 107, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_CSV_GET_VOLUME_NAME_FOR_VOLUME_MOUNT_POINT = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 149, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_CSV_GET_VOLUME_PATH_NAME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 148, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_CSV_GET_VOLUME_PATH_NAMES_FOR_VOLUME_NAME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 150, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_CSV_TUNNEL_REQUEST = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 145, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_DELETE_OBJECT_ID = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 40, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    /// <summary>
    /// FILE_SPECIAL_ACCESS adds nothing, so this code is 589824 + (43 &lt;&lt; 2) = 589824 + 172 =
    /// 589996 (0x000900AC). That is the same value it would have with FILE_ANY_ACCESS.
    /// </summary>
    internal static readonly uint FSCTL_DELETE_REPARSE_POINT = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 43, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_DELETE_USN_JOURNAL = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 62, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_DFSR_SET_GHOST_HANDLE_STATE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 110, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_DISMOUNT_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 8, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_ENABLE_UPGRADE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 52, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_ENCRYPTION_FSCTL_IO = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 54, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_ENUM_USN_DATA = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 44, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_EXTEND_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 60, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_FILE_PREFETCH = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 72, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_FILE_TYPE_NOTIFICATION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 129, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_FILESYSTEM_GET_STATISTICS = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 24, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_FIND_FILES_BY_SID = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 35, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_BOOT_AREA_INFO = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 140, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_COMPRESSION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 15, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_NTFS_FILE_RECORD = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 26, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_NTFS_VOLUME_DATA = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 25, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_OBJECT_ID = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 39, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_REPAIR = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 103, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_REPARSE_POINT = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 42, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_RETRIEVAL_POINTER_BASE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 141, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_RETRIEVAL_POINTERS = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 28, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_GET_VOLUME_BITMAP = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 27, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_INITIATE_REPAIR = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 106, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_INVALIDATE_VOLUMES = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 21, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_IS_CSV_FILE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 146, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_IS_FILE_ON_CSV_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 151, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_IS_PATHNAME_VALID = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 11, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_IS_VOLUME_DIRTY = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 30, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_IS_VOLUME_MOUNTED = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 10, METHOD_BUFFERED, FILE_ANY_ACCESS);

    /// <summary>
    /// Worked example matching the one traced in CTL_CODE: function 6 with buffered method and any
    /// access gives 0x00090018.
    /// </summary>
    internal static readonly uint FSCTL_LOCK_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 6, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_LOOKUP_STREAM_FROM_CLUSTER = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 127, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_MAKE_MEDIA_COMPATIBLE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 76, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_SET_BOOTLOADER_ACCESSED = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 19, METHOD_NEITHER, FILE_ANY_ACCESS);

    /// <summary>
    /// This field shares the exact value of FSCTL_SET_BOOTLOADER_ACCESSED and is copied from it. A
    /// lookup or switch keyed on the code cannot tell the two names apart. The source field must
    /// stay declared directly above, or this alias would read 0.
    /// </summary>
    internal static readonly uint FSCTL_MARK_AS_SYSTEM_HIVE = FSCTL_SET_BOOTLOADER_ACCESSED;

    internal static readonly uint FSCTL_MARK_HANDLE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 63, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_MARK_VOLUME_DIRTY = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 12, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_MOVE_FILE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 29, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_OPBATCH_ACK_CLOSE_PENDING = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 4, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_OPLOCK_BREAK_ACK_NO_2 = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 20, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_OPLOCK_BREAK_ACKNOWLEDGE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 3, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_OPLOCK_BREAK_NOTIFY = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 5, METHOD_BUFFERED, FILE_ANY_ACCESS);

    /// <summary>
    /// Read access sets bit 14, so this code is 589824 + 16384 + (51 &lt;&lt; 2) = 204, plus method
    /// 3. That gives 606415 (0x000940CF).
    /// </summary>
    internal static readonly uint FSCTL_QUERY_ALLOCATED_RANGES = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 51, METHOD_NEITHER, FILE_READ_DATA);

    internal static readonly uint FSCTL_QUERY_DEPENDENT_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 124, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_QUERY_FAT_BPB = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 22, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_QUERY_FILE_SYSTEM_RECOGNITION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 147, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_QUERY_ON_DISK_VOLUME_INFO = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 79, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_QUERY_PAGEFILE_ENCRYPTION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 122, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_QUERY_PERSISTENT_VOLUME_STATE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 143, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_QUERY_RETRIEVAL_POINTERS = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 14, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_QUERY_SPARING_INFO = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 78, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_QUERY_USN_JOURNAL = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 61, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_READ_FILE_USN_DATA = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 58, METHOD_NEITHER, FILE_ANY_ACCESS);

    /// <summary>
    /// METHOD_OUT_DIRECT must be declared before the next initializer, which is its only user in
    /// this class. Moved below it, that code would be built with method 0 instead of 2.
    /// </summary>
    internal static readonly uint METHOD_OUT_DIRECT = 2;

    /// <summary>
    /// Worked example: 589824 + (1 &lt;&lt; 14) = 16384, plus (71 &lt;&lt; 2) = 284, plus method 2,
    /// gives 606494 (0x0009411E).
    /// </summary>
    internal static readonly uint FSCTL_READ_FROM_PLEX = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 71, METHOD_OUT_DIRECT, FILE_READ_DATA);

    internal static readonly uint FSCTL_READ_RAW_ENCRYPTED = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 56, METHOD_NEITHER, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_READ_USN_JOURNAL = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 46, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_RECALL_FILE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 69, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_REQUEST_BATCH_OPLOCK = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 2, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_REQUEST_FILTER_OPLOCK = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 23, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_REQUEST_OPLOCK = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 144, METHOD_BUFFERED, FILE_ANY_ACCESS);

    /// <summary>
    /// With function 0, buffered method and any access, only the device type remains. This code
    /// equals 589824 (0x00090000), the smallest code built here.
    /// </summary>
    internal static readonly uint FSCTL_REQUEST_OPLOCK_LEVEL_1 = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 0, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_REQUEST_OPLOCK_LEVEL_2 = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 1, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_RESET_VOLUME_ALLOCATION_HINTS = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 123, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_SD_GLOBAL_CHANGE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 125, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_SECURITY_ID_CHECK = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 45, METHOD_NEITHER, FILE_READ_DATA);

    /// <summary>
    /// Combined read and write access: 1 | 2 = 3, and 3 &lt;&lt; 14 = 49152. The code is 589824 +
    /// 49152 + (16 &lt;&lt; 2) = 64, giving 639040 (0x0009C040).
    /// </summary>
    internal static readonly uint FSCTL_SET_COMPRESSION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 16, METHOD_BUFFERED, FILE_READ_DATA | FILE_WRITE_DATA);

    internal static readonly uint FSCTL_SET_DEFECT_MANAGEMENT = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 77, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_SET_ENCRYPTION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 53, METHOD_NEITHER, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_SET_OBJECT_ID = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 38, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_SET_OBJECT_ID_EXTENDED = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 47, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_SET_PERSISTENT_VOLUME_STATE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 142, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_SET_REPAIR = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 102, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_SET_REPARSE_POINT = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 41, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_SET_SHORT_NAME_BEHAVIOR = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 109, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_SET_SPARSE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 49, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_SET_VOLUME_COMPRESSION_STATE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 80, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    /// <summary>
    /// Write-only access: 2 &lt;&lt; 14 = 32768. The code is 589824 + 32768 + (50 &lt;&lt; 2) =
    /// 200, giving 622792 (0x000980C8).
    /// </summary>
    internal static readonly uint FSCTL_SET_ZERO_DATA = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 50, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_SET_ZERO_ON_DEALLOCATION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 101, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_SHRINK_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 108, METHOD_BUFFERED, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_SIS_COPYFILE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 64, METHOD_BUFFERED, FILE_ANY_ACCESS);

    /// <summary>
    /// Uses the same read-write access bits as FSCTL_SET_COMPRESSION, so both codes have 0xC000
    /// set. They differ only in the function field.
    /// </summary>
    internal static readonly uint FSCTL_SIS_LINK_FILES = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 65, METHOD_BUFFERED, FILE_READ_DATA | FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_CREATE_MINIVERSION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 95, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_CREATE_SECONDARY_RM = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 90, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_GET_METADATA_INFO = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 91, METHOD_BUFFERED, FILE_READ_DATA);

    internal static readonly uint FSCTL_TXFS_GET_TRANSACTED_VERSION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 92, METHOD_BUFFERED, FILE_READ_DATA);

    internal static readonly uint FSCTL_TXFS_LIST_TRANSACTION_LOCKED_FILES = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 120, METHOD_BUFFERED, FILE_READ_DATA);

    internal static readonly uint FSCTL_TXFS_LIST_TRANSACTIONS = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 121, METHOD_BUFFERED, FILE_READ_DATA);

    internal static readonly uint FSCTL_TXFS_MODIFY_RM = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 81, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_QUERY_RM_INFORMATION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 82, METHOD_BUFFERED, FILE_READ_DATA);

    internal static readonly uint FSCTL_TXFS_READ_BACKUP_INFORMATION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 88, METHOD_BUFFERED, FILE_READ_DATA);

    /// <summary>
    /// Function 126 with any access gives 589824 + 504 = 590328 (0x000901F8). Its counterpart
    /// without the 2 suffix has function 88 and read access, so the two have different codes.
    /// </summary>
    internal static readonly uint FSCTL_TXFS_READ_BACKUP_INFORMATION2 = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 126, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_TXFS_ROLLFORWARD_REDO = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 84, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_ROLLFORWARD_UNDO = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 85, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_SAVEPOINT_INFORMATION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 94, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_SHUTDOWN_RM = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 87, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_START_RM = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 86, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_TRANSACTION_ACTIVE = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 99, METHOD_BUFFERED, FILE_READ_DATA);

    internal static readonly uint FSCTL_TXFS_WRITE_BACKUP_INFORMATION = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 89, METHOD_BUFFERED, FILE_WRITE_DATA);

    internal static readonly uint FSCTL_TXFS_WRITE_BACKUP_INFORMATION2 = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 128, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_UNLOCK_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 7, METHOD_BUFFERED, FILE_ANY_ACCESS);

    internal static readonly uint FSCTL_WAIT_FOR_REPAIR = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 104, METHOD_BUFFERED, FILE_ANY_ACCESS);

    /// <summary>
    /// Special access contributes no bits here either. The code is 589824 + (55 &lt;&lt; 2) + 3 =
    /// 590047 (0x000900DF).
    /// </summary>
    internal static readonly uint FSCTL_WRITE_RAW_ENCRYPTED = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 55, METHOD_NEITHER, FILE_SPECIAL_ACCESS);

    internal static readonly uint FSCTL_WRITE_USN_CLOSE_RECORD = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 59, METHOD_NEITHER, FILE_ANY_ACCESS);

    /// <summary>
    /// Declared after every initializer in the class, and none of them reads it. Any new code that
    /// uses METHOD_IN_DIRECT must be declared below this line. Otherwise the code would see the
    /// default 0 and be built as a buffered code.
    /// </summary>
    internal static readonly uint METHOD_IN_DIRECT = 1;
  }
}
