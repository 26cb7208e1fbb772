Vue.createApp({
    setup() {
        const mainGridRef = Vue.ref(null);
        const mainModalRef = Vue.ref(null);
        const vendorIdRef = Vue.ref(null);
        const { state, handler } = useListPage({
            url: '/api/vendor-contacts',
            title: 'Vendor Contact',
            blank: { id: 0, name: '', number: '', phoneNumber: '', emailAddress: '', jobTitle: '', vendorId: null, description: '' },
            columns: [
                { title: 'Number', field: 'number' },
                { title: 'Name', field: 'name' },
                { title: 'Job Title', field: 'jobTitle' },
                { title: 'Vendor', field: 'vendorId' },
                { title: 'Phone Number', field: 'phoneNumber' },
                { title: 'Email Address', field: 'emailAddress' }
            ],
            gridRef: mainGridRef,
            modalRef: mainModalRef,
            lookups: { vendorId: ['/api/lookups/vendors', vendorIdRef] }
        });
        return { mainGridRef, mainModalRef, vendorIdRef, state, handler };
    }
}).mount('#app');
