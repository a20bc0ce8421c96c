# make test: builds everything and runs the tests under xvfb-run on the stand-ins.
# make run: starts the stand-in server and the program on the stand-in device.
SHELL = /bin/bash
PORT ?= 8089
TEST_PORT ?= 8090
RUN_STATE ?= $(HOME)/.deviceupdate
SERVER = stubs/server/bin/Debug/net48/server.exe
DEVICE = LD_LIBRARY_PATH=$(CURDIR)/stubs/device/bin PATH=$(CURDIR)/stubs/device/wceload/bin/Debug/net48:$$PATH no_proxy=

.PHONY: build test run

build:
	dotnet build DeviceUpdate.sln
	chmod +x stubs/device/wceload/bin/Debug/net48/wceload.exe
	mkdir -p stubs/device/bin
	gcc -shared -fPIC -Wall -o stubs/device/bin/libcoredll.so stubs/device/coredll.c

# Starts the stand-in server on port $(1), runs $(2), stops the server when $(2) ends.
with_server = mono $(SERVER) $(1) & trap "kill $$!" EXIT; \
	for i in $$(seq 50); do (echo > /dev/tcp/127.0.0.1/$(1)) 2>/dev/null && break; sleep 0.2; done; \
	$(2)

test: build
	rm -rf obj/registry obj/tmp && mkdir -p obj/tmp && cp -r stubs/device/registry obj/registry
	$(call with_server,$(TEST_PORT),$(DEVICE) MONO_REGISTRY_PATH=$(CURDIR)/obj/registry TMPDIR=$(CURDIR)/obj/tmp http_proxy=http://127.0.0.1:$(TEST_PORT)/ \
		xvfb-run -a dotnet test tests/DeviceUpdate.Tests --no-build)

run: build
	[ -d $(RUN_STATE)/registry ] || (mkdir -p $(RUN_STATE) && cp -r stubs/device/registry $(RUN_STATE)/registry)
	$(call with_server,$(PORT),$(DEVICE) MONO_REGISTRY_PATH=$(RUN_STATE)/registry http_proxy=http://127.0.0.1:$(PORT)/ \
		mono src/bin/Debug/net48/DeviceUpdate.exe)
