/* Stand-in for the Windows ole32.dll that Mono lacks: COM needs no set-up here, so both calls report S_OK. */
unsigned int CoInitialize(int pReserved) { return 0; }

unsigned int CoInitializeSecurity(int pVoid, int cAuthSvc, int asAuthSvc, int pReserved1, int dwAuthnLevel,
	int dwImpLevel, int pAuthList, int dwCapabilities, int pReserved3) { return 0; }
