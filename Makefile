KERNEL32 = stubs/kernel32/libkernel32.so
MONO_ENV = MONO_IOMAP=all LD_PRELOAD=$(CURDIR)/$(KERNEL32)
EXE = src/Snarl5ConfigConverterCmd/bin/Debug/net48/Snarl5ConfigConverterCmd.exe

.PHONY: build test run

# the soname lets Mono's dlopen of "kernel32" find the preloaded library
$(KERNEL32): stubs/kernel32/kernel32.c
	gcc -shared -fPIC -Wl,-soname,libkernel32.so -o $@ $<

build:
	dotnet build src/Snarl5ConfigConverterCmd

test: $(KERNEL32)
	$(MONO_ENV) dotnet test tests/Snarl5ConfigConverterCmd.Tests

run: $(KERNEL32) build
	$(MONO_ENV) mono $(EXE) $(ARGS)
